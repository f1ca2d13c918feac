/*
 * Wraps a DevExpress-based grid in a page panel: an optional h1 header, then a row with a filter
 * panel on the left and a toolbar on the right, then the grid inside a card. The grid's component
 * reference is only captured during the first render. Controls that need it (filter panel,
 * refresh, column chooser, export) are therefore held back until OnAfterRender sets
 * _gridInitialized and forces a second render. When the grid signals that its layout has loaded,
 * the captured filter panel is asked to initialise its filter, and the panel re-renders only if
 * that call returns true. Most parameters pass straight through to DxGridWrapper.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

public class AceDxGridPanel : ComponentBase
{
	/// <summary>
	/// Reference captured from the rendered FilterPanelComponent; it stays null while the panel
	/// isn't rendered (before the second render, or when VisibleAddFilterButton is false), and then
	/// OnGridLayoutLoaded does nothing.
	/// </summary>
	private FilterPanelComponent filter;
	/// <summary>
	/// Set once after the first render; it gates every control that needs GridWrapper, because
	/// component references are assigned only after the render that creates them.
	/// </summary>
	private bool _gridInitialized;

	[Parameter]
	public required Type ItemType { get; set; }

	[Parameter]
	public required object Data { get; set; }

	[Parameter]
	public RenderFragment Columns { get; set; }

	[Parameter]
	public string LocalStorageKey { get; set; }

	[Parameter]
	public bool AutoFitColumnsWidth { get; set; } = true;

	[Parameter]
	public string CssClass { get; set; }

	[Parameter]
	public EventCallback<GridRowClickEventArgs> RowClick { get; set; }

	[Parameter]
	public GridColumnResizeMode ColumnResizeMode { get; set; } = GridColumnResizeMode.NextColumn;
	
	[Parameter]
	public EventCallback<MouseEventArgs> CreateNewRow { get; set; }

	[Parameter]
	public bool ShowAllRows { get; set; }

	[Parameter]
	public string KeyFieldName { get; set; }

	[Parameter]
	public string Header { get; set; }

	[Parameter]
	public bool VisibleCreateButton { get; set; }

	[Parameter]
	public bool VisiblePageSizeSelector { get; set; } = true;

	[Parameter]
	public bool VisibleRefreshButton { get; set; }

	[Parameter]
	public RenderFragment Buttons { get; set; }

	[Parameter]
	public string CreateButtonRoles { get; set; }

	[Parameter]
	public Action<GridCustomizeElementEventArgs> OnCustomizeGridElement { get; set; }

	[Parameter]
	public bool VisibleExportButton { get; set; } = true;

	[Parameter]
	public bool VisibleAddFilterButton { get; set; } = true;

	[Parameter]
	public bool VisibleChooseColumns { get; set; } = true;

	[Parameter]
	public bool ShowSearchBox { get; set; }

	[Parameter]
	public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.Single;

	/// <summary>
	/// Assigned by the reference capture in BuildRenderTree; null until the grid has rendered once,
	/// so GridReload and the render conditions check it first.
	/// </summary>
	public DxGridWrapper GridWrapper { get; private set; }
	[Parameter]
	public EventCallback<object> SelectedDataItemChanged { get; set; }

	[Parameter]
	public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if(!string.IsNullOrEmpty(Header))
		{
			builder.OpenElement(0, "h1");
			builder.AddContent(1, Header);
			builder.CloseElement();
		}

		// Sequence numbers are fixed literals per call site, as Blazor's diffing requires;
		// RenderToolbar uses its own range inside the layout fragment.
		builder.OpenElement(2, "div");
		builder.AddAttribute(3, "class", "row");

		builder.OpenElement(4, "div");
		builder.AddAttribute(5, "class", "col");
		// On the first render GridWrapper is still null and _gridInitialized false, so the filter
		// panel appears only on the second render triggered from OnAfterRender.
		if(_gridInitialized && VisibleAddFilterButton && GridWrapper != null)
		{
			builder.OpenComponent<FilterPanelComponent>(6);
			builder.AddComponentParameter(7, "ItemType", ItemType);
			builder.AddComponentParameter(8, "Visible", true);
			builder.AddComponentParameter(9, "Grid", GridWrapper.Grid);
			builder.AddComponentReferenceCapture(10, value => filter = (FilterPanelComponent)value);
			builder.CloseComponent();
		}
		builder.CloseElement();
		builder.AddMarkupContent(11, "\r\n\t");

		builder.OpenElement(12, "div");
		builder.AddAttribute(13, "class", "col-auto");
		builder.OpenComponent<DxFormLayout>(14);
		builder.AddAttribute(15, "ChildContent", (RenderFragment)(layoutBuilder =>
		{
			layoutBuilder.OpenComponent<DxFormLayoutItem>(16);
			// The toolbar sits in a single form layout item; the item's context argument is
			// ignored and RenderToolbar is used directly as the fragment.
			layoutBuilder.AddAttribute(17, "ChildContent", (RenderFragment<object>)(_ => RenderToolbar));
			layoutBuilder.CloseComponent();
		}));
		builder.CloseComponent();
		builder.CloseElement();

		builder.CloseElement();
		builder.AddMarkupContent(50, "\r\n\r\n");

		builder.OpenElement(51, "div");
		builder.AddAttribute(52, "class", "card border-0 bg-form-white mb-3 mt-3");
		builder.OpenElement(53, "div");
		builder.AddAttribute(54, "class", "card-body");
		builder.OpenComponent<DxGridWrapper>(55);
		builder.AddComponentParameter(56, "Data", Data);
		builder.AddComponentParameter(57, "AllowEdit", false);
		builder.AddComponentParameter(58, "AutoFitColumnsWidth", AutoFitColumnsWidth);
		builder.AddComponentParameter(59, "LocalStorageKey", LocalStorageKey);
		builder.AddComponentParameter(60, "ShowAllRows", ShowAllRows);
		builder.AddComponentParameter(61, "VisiblePageSizeSelector", VisiblePageSizeSelector);
		builder.AddComponentParameter(62, "CssClass", CssClass);
		builder.AddComponentParameter(63, "ColumnResizeMode", ColumnResizeMode);
		builder.AddComponentParameter(64, "KeyFieldName", KeyFieldName);
		builder.AddComponentParameter(65, "ShowSearchBox", ShowSearchBox);
		builder.AddComponentParameter(66, "SelectionMode", SelectionMode);
		builder.AddComponentParameter(67, "SelectedDataItemChanged", SelectedDataItemChanged);
		builder.AddComponentParameter(68, "SelectedDataItemsChanged", SelectedDataItemsChanged);
		// Wraps the parameter in a delegate that reads OnCustomizeGridElement at call time, so a
		// null parameter is tolerated and the wrapper never receives null.
		builder.AddComponentParameter(69, "OnCustomizeGridElement", new Action<GridCustomizeElementEventArgs>(e => OnCustomizeGridElement?.Invoke(e)));
		// Hooks the grid's layout-loaded notification so the filter panel can initialise only
		// after the grid's layout is available.
		builder.AddComponentParameter(70, "OnLayoutLoadeded", new EventHandler(OnGridLayoutLoaded));
		builder.AddComponentParameter(71, "RowClick", RowClick);
		// Columns is forwarded inside a new fragment; a null Columns renders nothing.
		builder.AddAttribute(72, "Columns", (RenderFragment)(columnsBuilder => columnsBuilder.AddContent(73, Columns)));
		builder.AddComponentReferenceCapture(74, value => GridWrapper = (DxGridWrapper)value);
		builder.CloseComponent();
		builder.CloseElement();
		builder.CloseElement();
	}

	private void RenderToolbar(RenderTreeBuilder builder)
	{
		builder.OpenElement(18, "div");
		builder.AddAttribute(19, "style", "margin-left: auto; display: flex; gap: 5px;");

		// Refresh also requires the inner Grid, since its click handler goes through GridReload;
		// the column chooser and export only check GridWrapper and pass Grid as it is.
		if(_gridInitialized && VisibleRefreshButton && GridWrapper?.Grid != null)
		{
			builder.OpenComponent<DxButton>(20);
			builder.AddComponentParameter(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, GridReload));
			builder.AddComponentParameter(22, "IconCssClass", "fa-solid fa-rotate");
			builder.AddComponentParameter(23, "RenderStyle", ButtonRenderStyle.Dark);
			builder.AddComponentParameter(24, "SizeMode", SizeMode.Large);
			builder.AddComponentParameter(25, "RenderStyleMode", ButtonRenderStyleMode.Outline);
			builder.CloseComponent();
		}

		if(_gridInitialized && VisibleChooseColumns && GridWrapper != null)
		{
			builder.OpenComponent<DxEditColumnsWrapper>(26);
			builder.AddComponentParameter(27, "Grid", GridWrapper.Grid);
			builder.AddComponentParameter(28, "AutoFitColumnsWidth", AutoFitColumnsWidth);
			builder.CloseComponent();
		}

		if(_gridInitialized && VisibleExportButton && GridWrapper != null)
		{
			builder.OpenComponent<DxExportWrapper>(29);
			builder.AddComponentParameter(30, "Grid", GridWrapper.Grid);
			builder.AddComponentParameter(31, "Data", Data);
			builder.CloseComponent();
		}

		if(Buttons != null)
			builder.AddContent(32, Buttons);

		// Without CreateButtonRoles the create button is shown to everyone; otherwise
		// AuthorizeView renders it only for users in one of the comma-separated roles, e.g.
		// "Admin,Editor". Both branches build the same button with the same test id.
		if(VisibleCreateButton)
		{
			if(string.IsNullOrEmpty(CreateButtonRoles))
			{
				builder.OpenComponent<DxButton>(33);
				builder.AddComponentParameter(34, "data-testid", "create-new-button");
				builder.AddComponentParameter(35, "Click", CreateNewRow);
				builder.AddComponentParameter(36, "RenderStyle", ButtonRenderStyle.Primary);
				builder.AddComponentParameter(37, "SizeMode", SizeMode.Large);
				builder.AddComponentParameter(38, "Text", Resource.Create);
				builder.AddComponentParameter(39, "IconCssClass", "fas fa-add");
				builder.CloseComponent();
			}
			else
			{
				builder.OpenComponent<AuthorizeView>(40);
				builder.AddComponentParameter(41, "Roles", CreateButtonRoles);
				// The authentication state passed to Authorized is ignored; only the role check
				// decides visibility.
				builder.AddAttribute(42, "Authorized", (RenderFragment<AuthenticationState>)(_ => authorizedBuilder =>
				{
					authorizedBuilder.OpenComponent<DxButton>(43);
					authorizedBuilder.AddComponentParameter(44, "data-testid", "create-new-button");
					authorizedBuilder.AddComponentParameter(45, "Click", CreateNewRow);
					authorizedBuilder.AddComponentParameter(46, "RenderStyle", ButtonRenderStyle.Primary);
					authorizedBuilder.AddComponentParameter(47, "SizeMode", SizeMode.Large);
					authorizedBuilder.AddComponentParameter(48, "Text", Resource.Create);
					authorizedBuilder.AddComponentParameter(49, "IconCssClass", "fas fa-add");
					authorizedBuilder.CloseComponent();
				}));
				builder.CloseComponent();
			}
		}

		builder.CloseElement();
	}

	/// <summary>
	/// By the end of the first render the grid reference is captured, so setting the flag and
	/// calling StateHasChanged renders the filter panel and the grid-dependent buttons; limiting
	/// this to firstRender prevents an endless render loop.
	/// </summary>
	protected override void OnAfterRender(bool firstRender)
	{
		if(firstRender)
		{
			_gridInitialized = true;
			StateHasChanged();
		}
	}

	/// <summary>
	/// Invoked by the grid wrapper through OnLayoutLoadeded; it re-renders only when InitFilter
	/// returns true, and does nothing while no filter panel is captured.
	/// </summary>
	private void OnGridLayoutLoaded(object sender, EventArgs args)
	{
		if(filter != null && filter.InitFilter())
			StateHasChanged();
	}

	/// <summary>
	/// Public so a parent holding a reference can reload the grid; it does nothing before the grid
	/// reference exists.
	/// </summary>
	public void GridReload()
	{
		if(GridWrapper?.Grid != null)
			GridWrapper.Grid.Reload();
	}
}
