/*
 * Renders a card around a `DxGridWrapper` grid, building the tree by hand with fixed sequence
 * numbers. The card has an optional Bootstrap collapse header, a row with the filter panel and
 * toolbar, and the grid itself. The grid reference is only captured after the first render.
 * `OnAfterRender` therefore sets `_gridInitialized` and re-renders, and only that second pass adds
 * the filter panel and grid-bound toolbar buttons. `gridVisible` keeps the filter/toolbar row
 * hidden until the body is first shown, and `PanelExpanded` then reveals it and auto-fits columns.
 * The wrapper's layout-loaded event lets the captured filter panel initialise and request another
 * render.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components
{
	public class AceDxGridCard : ComponentBase
	{
		[Parameter] public required Type ItemType { get; set; }
		[Parameter] public required object Data { get; set; }
		[Parameter] public RenderFragment Columns { get; set; }
		[Parameter] public string LocalStorageKey { get; set; }

		[Parameter] public bool AutoFitColumnsWidth { get; set; } = true;
		[Parameter] public GridColumnResizeMode ColumnResizeMode { get; set; } = GridColumnResizeMode.NextColumn;
		[Parameter] public EventCallback<GridRowClickEventArgs> RowClick { get; set; }
		[Parameter] public EventCallback<MouseEventArgs> CreateNewRow { get; set; }

		[Parameter] public bool ShowAllRows { get; set; }
		[Parameter] public bool VisiblePageSizeSelector { get; set; } = true;
		[Parameter] public string CssClass { get; set; }
		[Parameter] public string KeyFieldName { get; set; }
		[Parameter] public string Header { get; set; }
		[Parameter] public bool VisibleCreateButton { get; set; }
		[Parameter] public bool VisibleRefreshButton { get; set; }
		[Parameter] public bool VisibleExportButton { get; set; } = true;
		[Parameter] public bool VisibleAddFilterButton { get; set; } = true;
		[Parameter] public bool VisibleChooseColumns { get; set; } = true;
		[Parameter] public RenderFragment Buttons { get; set; }
		[Parameter] public string CreateButtonRoles { get; set; }
		[Parameter] public bool Collapsed { get; set; } = true;
		[Parameter] public bool AllowCollapse { get; set; } = true;
		
		public DxGridWrapper GridWrapper { get; private set; }
		[Parameter] public Action<GridCustomizeElementEventArgs> OnCustomizeGridElement { get; set; }
		[Parameter] public bool ShowSearchBox { get; set; }
		[Parameter] public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Single;
		[Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
		[Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }

		private bool gridVisible {  get; set; }
		private bool _gridInitialized = false;
		private string panelId = $"collapse-panel-{Guid.NewGuid()}";
		private FilterPanelComponent filter;

		/// <summary>
		/// Sequence numbers are literals kept unique per position. The header helper uses 4–28, the
		/// plain title 29–31 and the toolbar 51–82, so Blazor's diff never matches frames from
		/// different branches.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "card border-0 bg-form-white mt-3");
			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "card-body");

			// With collapsing allowed, the header is a clickable toggle. Otherwise a plain title
			// is written only when `Header` is non-empty.
			if (AllowCollapse)
			{
				RenderCollapsibleHeader(builder);
			}
			else if (!string.IsNullOrEmpty(Header))
			{
				builder.OpenElement(29, "h5");
				builder.AddAttribute(30, "class", "collapsible-title");
				builder.AddContent(31, Header);
				builder.CloseElement();
			}

			// Traced cases: collapsible and collapsed gives "collapsible-body collapse " (hidden);
			// collapsible and open adds "show"; non-collapsible always adds "show mt-0".
			// `OnParametersSet` also forces `Collapsed` false in that case.
			string bodyClass = AllowCollapse ? (Collapsed ? "" : "show") : "show mt-0";
			builder.OpenElement(32, "div");
			builder.AddAttribute(33, "class", "collapsible-body collapse " + bodyClass);
			builder.AddAttribute(34, "id", panelId);

			builder.OpenElement(35, "div");
			// Only this filter/toolbar row gets d-none while `gridVisible` is false; the grid
			// below sits outside the row.
			builder.AddAttribute(36, "class", "row " + (gridVisible ? "" : "d-none"));

			builder.OpenElement(37, "div");
			builder.AddAttribute(38, "class", "col");
			// On the first render `GridWrapper` is still null, so the filter panel appears only on
			// the re-render triggered from `OnAfterRender`.
			if (_gridInitialized && VisibleAddFilterButton && GridWrapper != null)
			{
				builder.OpenComponent<FilterPanelComponent>(39);
				builder.AddComponentParameter(40, "ItemType", ItemType);
				builder.AddComponentParameter(41, "Visible", true);
				builder.AddComponentParameter(42, "Grid", GridWrapper.Grid);
				// The captured `filter` is what `OnGridLayoutLoaded` calls `InitFilter` on; it
				// stays null when the panel is never rendered.
				builder.AddComponentReferenceCapture(43, component => filter = (FilterPanelComponent)component);
				builder.CloseComponent();
			}
			builder.CloseElement();

			builder.OpenElement(45, "div");
			builder.AddAttribute(46, "class", "col-auto");
			builder.OpenComponent<DxFormLayout>(47);
			builder.AddAttribute(48, "ChildContent", (RenderFragment)(layoutBuilder =>
			{
				layoutBuilder.OpenComponent<DxFormLayoutItem>(49);
				// The layout item's context is ignored; the lambda returns the `RenderToolbar`
				// method group as the fragment.
				layoutBuilder.AddAttribute(50, "ChildContent", (RenderFragment<object>)(context => RenderToolbar));
				layoutBuilder.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();

			builder.OpenElement(84, "div");
			builder.AddAttribute(85, "class", "w-100");
			builder.OpenComponent<DxGridWrapper>(86);
			builder.AddComponentParameter(87, "Data", Data);
			builder.AddComponentParameter(88, "AllowEdit", false);
			builder.AddComponentParameter(89, "AutoFitColumnsWidth", AutoFitColumnsWidth);
			builder.AddComponentParameter(90, "LocalStorageKey", LocalStorageKey);
			builder.AddComponentParameter(91, "ShowAllRows", ShowAllRows);
			builder.AddComponentParameter(92, "VisiblePageSizeSelector", VisiblePageSizeSelector);
			builder.AddComponentParameter(93, "CssClass", CssClass);
			// Wrapping in a lambda means the wrapper always receives a non-null action, which
			// reads the current `OnCustomizeGridElement` when it fires and does nothing when it is
			// unset.
			builder.AddComponentParameter(94, "OnCustomizeGridElement", new Action<GridCustomizeElementEventArgs>(e => OnCustomizeGridElement?.Invoke(e)));
			builder.AddComponentParameter(95, "ColumnResizeMode", ColumnResizeMode);
			builder.AddComponentParameter(96, "KeyFieldName", KeyFieldName);
			builder.AddComponentParameter(97, "ShowSearchBox", ShowSearchBox);
			builder.AddComponentParameter(98, "SelectionMode", SelectionMode);
			builder.AddComponentParameter(99, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, SelectedDataItemChanged));
			builder.AddComponentParameter(100, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, SelectedDataItemsChanged));
			// The wrapper's layout-loaded event is routed to `OnGridLayoutLoaded` so the filter
			// panel can initialise against the loaded layout.
			builder.AddComponentParameter(101, "OnLayoutLoadeded", new EventHandler(OnGridLayoutLoaded));
			builder.AddComponentParameter(102, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, RowClick));
			builder.AddAttribute(103, "Columns", (RenderFragment)(columnsBuilder => columnsBuilder.AddContent(104, Columns)));
			// `GridWrapper` is assigned after the wrapper renders. The public `Reload`, the
			// toolbar and the filter panel all depend on it.
			builder.AddComponentReferenceCapture(105, component => GridWrapper = (DxGridWrapper)component);
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderCollapsibleHeader(RenderTreeBuilder builder)
		{
			builder.OpenElement(4, "a");
			// When expanded the null concatenates as an empty string, leaving only the base
			// classes.
			builder.AddAttribute(5, "class", "text-body text-decoration-none " + (Collapsed ? "collapsed" : null));
			// The click fires on both opening and closing; the visual toggle itself comes from the
			// `data-bs-toggle` attributes, and `PanelExpanded` only acts the first time.
			builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PanelExpanded));
			builder.AddAttribute(7, "id", panelId + "-header");
			builder.AddAttribute(8, "data-bs-toggle", "collapse");
			builder.AddAttribute(9, "href", "#" + panelId);
			builder.AddAttribute(10, "role", "button");
			// Gives the lowercase "true" or "false" that ARIA expects, e.g. `Collapsed` false
			// yields "true".
			builder.AddAttribute(11, "aria-expanded", (!Collapsed).ToString().ToLower());
			builder.AddAttribute(12, "aria-controls", panelId);

			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "row");

			builder.OpenElement(15, "div");
			builder.AddAttribute(16, "class", "col");
			builder.OpenElement(17, "h5");
			builder.AddAttribute(18, "class", "collapsible-title");
			builder.AddContent(19, Header);
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenElement(21, "div");
			builder.AddAttribute(22, "class", "col-auto pt-2");
			// Both labels are always rendered; the collapsed/uncollapsed CSS classes decide which
			// one shows.
			builder.OpenElement(23, "span");
			builder.AddAttribute(24, "class", "uncollapsed-hide collpase-btn");
			builder.AddContent(25, Resource.Expand);
			builder.CloseElement();
			builder.OpenElement(26, "span");
			builder.AddAttribute(27, "class", "collapsed-hide collpase-btn");
			builder.AddContent(28, Resource.Collapse);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		private void RenderToolbar(RenderTreeBuilder builder)
		{
			builder.OpenElement(51, "div");
			builder.AddAttribute(52, "style", "margin-left: auto; display: flex; gap: 5px;");

			// The refresh click calls `Grid.Reload` directly, so it also requires `Grid` itself to
			// be non-null.
			if (_gridInitialized && VisibleRefreshButton && GridWrapper?.Grid != null)
			{
				builder.OpenComponent<DxButton>(53);
				builder.AddComponentParameter(54, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => GridWrapper.Grid.Reload()));
				builder.AddComponentParameter(55, "IconCssClass", "fa-solid fa-rotate");
				builder.AddComponentParameter(56, "RenderStyle", ButtonRenderStyle.Dark);
				builder.AddComponentParameter(57, "SizeMode", SizeMode.Large);
				builder.AddComponentParameter(58, "RenderStyleMode", ButtonRenderStyleMode.Outline);
				builder.CloseComponent();
			}

			if (_gridInitialized && VisibleChooseColumns && GridWrapper != null)
			{
				builder.OpenComponent<DxEditColumnsWrapper>(59);
				builder.AddComponentParameter(60, "Grid", GridWrapper.Grid);
				builder.AddComponentParameter(61, "AutoFitColumnsWidth", AutoFitColumnsWidth);
				builder.CloseComponent();
			}

			if (_gridInitialized && VisibleExportButton && GridWrapper != null)
			{
				builder.OpenComponent<DxExportWrapper>(62);
				builder.AddComponentParameter(63, "Grid", GridWrapper.Grid);
				builder.AddComponentParameter(64, "Data", Data);
				builder.CloseComponent();
			}

			if (Buttons != null)
			{
				builder.AddContent(65, Buttons);
			}

			// With no roles every user sees the create button; otherwise `AuthorizeView` renders
			// it only for users in `CreateButtonRoles`.
			if (VisibleCreateButton)
			{
				if (string.IsNullOrEmpty(CreateButtonRoles))
				{
					RenderCreateButton(builder);
				}
				else
				{
					builder.OpenComponent<AuthorizeView>(73);
					builder.AddComponentParameter(74, "Roles", CreateButtonRoles);
					// The authentication state is ignored; `RenderCreateButton` is returned as the
					// authorized content.
					builder.AddAttribute(75, "Authorized", (RenderFragment<AuthenticationState>)(state => RenderCreateButton));
					builder.CloseComponent();
				}
			}

			builder.CloseElement();
		}

		private void RenderCreateButton(RenderTreeBuilder builder)
		{
			builder.OpenComponent<DxButton>(76);
			// Passed as a component parameter, so it reaches the button only if `DxButton`
			// forwards unmatched attributes.
			builder.AddComponentParameter(77, "data-testid", "create-new-button");
			builder.AddComponentParameter(78, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewRow));
			builder.AddComponentParameter(79, "RenderStyle", ButtonRenderStyle.Primary);
			builder.AddComponentParameter(80, "SizeMode", SizeMode.Large);
			builder.AddComponentParameter(81, "Text", Resource.Create);
			builder.AddComponentParameter(82, "IconCssClass", "fas fa-add");
			builder.CloseComponent();
		}

		/// <summary>
		/// Runs the second render exactly once. By then `GridWrapper` has been captured, so the
		/// grid-dependent controls can be added.
		/// </summary>
		protected override void OnAfterRender(bool firstRender)
		{
			if (firstRender)
			{
				_gridInitialized = true;
				StateHasChanged();
			}
		}

		/// <summary>
		/// This runs on every parameter update, so gridVisible is set once Collapsed is false and is
		/// kept after the user has opened the body. When collapsing is not allowed, the body is always
		/// shown, so Collapsed is forced false before gridVisible is set.
		/// </summary>
		protected override void OnParametersSet()
		{
			base.OnParametersSet();

			if (!AllowCollapse)
				Collapsed = false;

			// Example: starting with `Collapsed` true leaves this false. A later parameter set
			// with `Collapsed` false makes it true, and it stays true even if the parent collapses
			// again.
			gridVisible = gridVisible || !Collapsed;
		}

		/// <summary>
		/// Does nothing when the wrapper or its grid does not exist yet.
		/// </summary>
		public void Reload()
		{
			GridWrapper?.Grid?.Reload();
		}

		/// <summary>
		/// Only the first opening does work; later clicks find `gridVisible` already true and
		/// return at once.
		/// </summary>
		private async Task PanelExpanded()
		{
			if (!gridVisible)
			{
				gridVisible = true;
				// The yield lets the card re-render without d-none before the fit measures the grid.
				await Task.Yield();
				// Columns are fitted now because a fit done while the body was hidden would have
				// nothing visible to measure.
				if (AutoFitColumnsWidth)
					GridWrapper?.Grid.AutoFitColumnWidths();
			}
		}

		/// <summary>
		/// `filter` is null when `VisibleAddFilterButton` is false or the panel is not yet
		/// rendered. `InitFilter` returning true is the only case that causes a re-render.
		/// </summary>
		private void OnGridLayoutLoaded(object sender, EventArgs args)
		{
			if (filter is not null && filter.InitFilter())
			{
				StateHasChanged();
			}
		}
	}
}
