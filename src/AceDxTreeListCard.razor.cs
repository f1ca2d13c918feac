/*
 * Renders a Bootstrap card around a DevExpress tree list held by DxTreeListWrapper, with an
 * optional collapsible header, a filter panel and a toolbar of refresh, column chooser, export,
 * custom and create buttons. Drawing takes two passes. The first render creates the wrapper and
 * captures its reference, and OnAfterRender then sets _gridInitialized and renders again so that
 * the filter panel and the grid-bound toolbar controls can be given the inner tree list.
 * gridVisible starts false and is only ever set to true, by OnParametersSet or by the first header
 * click. When the wrapper reports its layout loaded, the captured filter panel is asked to
 * initialise its filter, and the card re-renders if it did.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;
public class AceDxTreeListCard : ComponentBase
{

    /// <summary>
    /// Only the filter panel receives this; the tree list gets Data without a type.
    /// </summary>
    [Parameter] public required Type ItemType { get; set; }
    /// <summary>
    /// Handed both to the tree list wrapper and to the export wrapper, so the export works on the
    /// same object the tree list shows.
    /// </summary>
    [Parameter] public required object Data { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }

    [Parameter] public string? LocalStorageKey { get; set; }

    /// <summary>
    /// Read in three places: it is forwarded to the wrapper, it is forwarded to the column chooser,
    /// and it gates the width fit in PanelExpanded on first open.
    /// </summary>
    [Parameter] public bool AutoFitColumnsWidth { get; set; } = true;
    [Parameter] public EventCallback<TreeListRowClickEventArgs> RowClick { get; set; }
    /// <summary>
    /// Bound to the create button in both branches of RenderToolbar, the plain one and the
    /// role-gated one.
    /// </summary>
    [Parameter] public EventCallback<MouseEventArgs> CreateNewRow { get; set; }

    [Parameter] public bool ShowAllRows { get; set; } = false;
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? KeyFieldName { get; set; }
    [Parameter] public string? ParentKeyFieldName { get; set; }

    [Parameter] public string? Header { get; set; }

    [Parameter] public bool VisibleCreateButton { get; set; } = false;

    [Parameter] public bool VisibleRefreshButton { get; set; } = true;
    [Parameter] public bool VisiblePageSizeSelector { get; set; } = true;
    [Parameter] public bool VisibleExportButton { get; set; } = true;
    [Parameter] public bool VisibleAddFilterButton { get; set; } = true;
    [Parameter] public bool VisibleChooseColumns { get; set; } = true;

    [Parameter] public RenderFragment? Buttons { get; set; }
    /// <summary>
    /// This is the starting state only. OnParametersSet overwrites it with false whenever
    /// AllowCollapse is false.
    /// </summary>
    [Parameter] public bool Collapsed { get; set; } = true;
    [Parameter] public bool AllowCollapse { get; set; } = true;
    /// <summary>
    /// When this is null or empty, the create button is shown to everyone. Otherwise the button
    /// sits inside an AuthorizeView whose Roles take this string, a comma-separated role list.
    /// </summary>
    [Parameter] public string? CreateButtonRoles { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until the first render has
    /// completed.
    /// </summary>
    public DxTreeListWrapper? TreeListWrapper { get; private set; }
    /// <summary>
    /// The wrapper never receives this directly. It gets a lambda that reads this property when it
    /// is called, so a null value makes the customisation a no-op.
    /// </summary>
    [Parameter] public Action<TreeListCustomizeElementEventArgs>? OnCustomizeTreeListElement { get; set; }
    [Parameter] public bool ShowSearchBox { get; set; } = false;

    [Parameter] public TreeListSelectionMode SelectionMode { get; set; } = TreeListSelectionMode.Single;
    [Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }

    [Parameter] public TreeListColumnResizeMode ColumnResizeMode { get; set; } = TreeListColumnResizeMode.NextColumn;

    [Parameter] public bool TextWrapEnabled { get; set; } = false;

    [Parameter] public bool ToggleDetailOnRowClick { get; set; } = true;

    /// <summary>
    /// Stays false during the first render, when TreeListWrapper is not yet captured. Every control
    /// that needs the inner tree list checks this flag.
    /// </summary>
    private bool _gridInitialized;
    /// <summary>
    /// Controls the d-none class on the filter-and-toolbar row. Nothing in this class sets it back
    /// to false.
    /// </summary>
    private bool gridVisible { get; set; }

    [Parameter] public bool AutoExpandAllNodes { get; set; } = false;

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // By this point the wrapper reference has been captured. The extra StateHasChanged
            // forces the second pass that adds the filter panel, the refresh button, the column
            // chooser and the export button; without it they would wait for some unrelated
            // re-render.
            _gridInitialized = true;
            StateHasChanged();
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        // A card that cannot collapse must render its body with "show" and the grid row visible,
        // so the parameter is forced open here.
        if (!AllowCollapse)
            Collapsed = false;

        // This runs on every parameter update, so the grid is shown once Collapsed is false, and
        // stays shown after the user has opened the body and the parent re-renders this card.
        gridVisible = gridVisible || !Collapsed;
    }

    public void Reload()
    {
        // Does nothing before the first render, or while the wrapper has no inner TreeList. The
        // refresh button is bound to this method.
        TreeListWrapper?.TreeList?.Reload();
    }

    /// <summary>
    /// Bootstrap's data-bs-toggle makes the header open and close the panel, but this handler runs
    /// on every click. Only the first click while gridVisible is false does any work; every later
    /// click, including one that closes the panel, returns straight away.
    /// </summary>
    private async Task PanelExpanded()
    {
        if (!gridVisible)
        {
            gridVisible = true;
            // Column widths are fitted once the grid row loses d-none, so the fit is done on a
            // visible grid: the yield lets the card re-render first.
            await Task.Yield();
            if (AutoFitColumnsWidth)
                TreeListWrapper?.TreeList?.AutoFitColumnWidths();
        }
    }
    /// <summary>
    /// Each instance gets its own GUID-based id, so several cards on one page keep separate
    /// collapse targets. The header's href "#collapse-panel-…" and aria-controls point at the body
    /// div that carries this id.
    /// </summary>
    string panelId = $"collapse-panel-{Guid.NewGuid()}";
    /// <summary>
    /// Assigned by the reference capture when the filter panel renders. It stays null if
    /// VisibleAddFilterButton is false, and also before the second render.
    /// </summary>
    TreeFilterPanelComponent? filter;

    /// <summary>
    /// Passed to the wrapper as OnLayoutLoadeded. The card re-renders only when InitFilter reports
    /// true, and the call is skipped if the filter panel has not been rendered.
    /// </summary>
    private void OnTreeListLayoutLoaded(object sender, EventArgs args)
    {
        if (filter is not null && filter.InitFilter())
            StateHasChanged();
    }

    /// <summary>
    /// The tree is built as card, then card-body, then either the collapsible header or a plain
    /// title, then the collapse body. The collapse body holds a row with the filter column and the
    /// toolbar column, followed by the tree list container.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card border-0 bg-form-white mt-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");

        if (AllowCollapse)
        {
            builder.OpenElement(4, "a");
            // When Collapsed is false, concatenating null leaves only a trailing space, so the
            // "collapsed" class is simply absent.
            builder.AddAttribute(5, "class", "text-body text-decoration-none " + (Collapsed ? "collapsed" : null));
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PanelExpanded));
            builder.AddAttribute(7, "id", panelId + "-header");
            builder.AddAttribute(8, "data-bs-toggle", "collapse");
            builder.AddAttribute(9, "href", "#" + panelId);
            builder.AddAttribute(10, "role", "button");
            // bool.ToString gives "True" or "False", which is lowercased to the "true" or "false"
            // that aria-expanded expects.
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

            builder.AddMarkupContent(20, "\r\n\t\t\t\t\t");

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "col-auto pt-2");
            builder.OpenElement(23, "span");
            // Both the Expand and Collapse labels are always rendered. Which one shows is left to
            // the uncollapsed-hide and collapsed-hide classes.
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
        else if (!string.IsNullOrEmpty(Header))
        {
            // Without collapsing there is no click handler, so PanelExpanded never runs. The grid
            // row becomes visible through OnParametersSet instead, because Collapsed was forced to
            // false.
            builder.OpenElement(29, "h5");
            builder.AddAttribute(30, "class", "collapsible-title");
            builder.AddContent(31, Header);
            builder.CloseElement();
        }

        builder.OpenElement(32, "div");
        // The three outcomes are: collapsible and collapsed gives "collapsible-body collapse ",
        // collapsible and open appends "show", and non-collapsible appends "show mt-0".
        builder.AddAttribute(33, "class", "collapsible-body collapse " + (AllowCollapse ? (Collapsed ? "" : "show") : "show mt-0"));
        builder.AddAttribute(34, "id", panelId);

        builder.OpenElement(35, "div");
        // d-none hides only this filter-and-toolbar row. The tree list container opened further
        // down is a sibling of this row inside the collapse body.
        builder.AddAttribute(36, "class", "row " + (gridVisible ? "" : "d-none"));

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col");
        // The filter panel appears only from the second render on, once the wrapper exists, and it
        // receives the wrapper's inner TreeList.
        if (_gridInitialized && VisibleAddFilterButton && TreeListWrapper is not null)
        {
            builder.OpenComponent<TreeFilterPanelComponent>(39);
            builder.AddComponentParameter(40, "ItemType", ItemType);
            builder.AddComponentParameter(41, "Visible", true);
            builder.AddComponentParameter(42, "TreeList", TreeListWrapper.TreeList);
            builder.AddComponentReferenceCapture(43, component => filter = (TreeFilterPanelComponent)component);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.AddMarkupContent(44, "\r\n\t\t\t\t");

        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "col-auto");
        builder.OpenComponent<DxFormLayout>(47);
        builder.AddAttribute(48, "ChildContent", (RenderFragment)(layout =>
        {
            layout.OpenComponent<DxFormLayoutItem>(49);
            // The lambda ignores the layout item's context and returns the RenderToolbar method
            // group as the item's content.
            layout.AddAttribute(50, "ChildContent", (RenderFragment<object>)(_ => RenderToolbar));
            layout.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(83, "\r\n\r\n\t\t\t");

        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "w-100");
        builder.OpenComponent<DxTreeListWrapper>(86);
        builder.AddComponentParameter(87, "Data", Data);
        builder.AddComponentParameter(88, "AutoFitColumnsWidth", AutoFitColumnsWidth);
        builder.AddComponentParameter(89, "LocalStorageKey", LocalStorageKey);
        builder.AddComponentParameter(90, "ShowAllRows", ShowAllRows);
        builder.AddComponentParameter(91, "VisiblePageSizeSelector", VisiblePageSizeSelector);
        builder.AddComponentParameter(92, "CssClass", CssClass);
        // A new delegate is created on every render.
        builder.AddComponentParameter(93, "OnCustomizeTreeListElement", new Action<TreeListCustomizeElementEventArgs>(e => OnCustomizeTreeListElement?.Invoke(e)));
        builder.AddComponentParameter(94, "ColumnResizeMode", ColumnResizeMode);
        builder.AddComponentParameter(95, "KeyFieldName", KeyFieldName);
        builder.AddComponentParameter(96, "ParentKeyFieldName", ParentKeyFieldName);
        builder.AddComponentParameter(97, "ShowSearchBox", ShowSearchBox);
        builder.AddComponentParameter(98, "SelectionMode", SelectionMode);
        builder.AddComponentParameter(99, "SelectedDataItemChanged", EventCallback.Factory.Create(this, SelectedDataItemChanged));
        builder.AddComponentParameter(100, "SelectedDataItemsChanged", EventCallback.Factory.Create(this, SelectedDataItemsChanged));
        // This connects the wrapper's layout-loaded event to the filter initialisation above.
        builder.AddComponentParameter(101, "OnLayoutLoadeded", new EventHandler(OnTreeListLayoutLoaded));
        builder.AddComponentParameter(102, "TextWrapEnabled", TextWrapEnabled);
        builder.AddComponentParameter(103, "ToggleDetailOnRowClick", ToggleDetailOnRowClick);
        builder.AddComponentParameter(104, "AutoExpandAllNodes", AutoExpandAllNodes);
        builder.AddComponentParameter(105, "RowClick", EventCallback.Factory.Create(this, RowClick));
        builder.AddAttribute(106, "Columns", (RenderFragment)(columns => columns.AddContent(107, Columns)));
        // This capture supplies the reference that OnAfterRender's second pass and Reload depend
        // on.
        builder.AddComponentReferenceCapture(108, component => TreeListWrapper = (DxTreeListWrapper)component);
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a right-aligned flex strip. The order is refresh, column chooser, export,
    /// caller-supplied Buttons and then create; only the first three wait for grid initialisation.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "style", "margin-left: auto; display: flex; gap: 5px;");

        // Unlike the column chooser and export checks, the refresh check also requires the inner
        // TreeList to be non-null, because Reload calls into it.
        if (_gridInitialized && VisibleRefreshButton && TreeListWrapper?.TreeList is not null)
        {
            builder.OpenComponent<DxButton>(53);
            builder.AddComponentParameter(54, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Reload));
            builder.AddComponentParameter(55, "IconCssClass", "fa-solid fa-rotate");
            builder.AddComponentParameter(56, "RenderStyle", ButtonRenderStyle.Light);
            builder.AddComponentParameter(57, "SizeMode", SizeMode.Large);
            builder.AddComponentParameter(58, "RenderStyleMode", ButtonRenderStyleMode.Outline);
            builder.CloseComponent();
        }

        if (_gridInitialized && VisibleChooseColumns && TreeListWrapper is not null)
        {
            builder.OpenComponent<DxEditColumnsWrapper>(59);
            // The column chooser and the exporter both take the inner tree list as an IGrid.
            builder.AddComponentParameter(60, "Grid", TreeListWrapper.TreeList);
            builder.AddComponentParameter(61, "AutoFitColumnsWidth", AutoFitColumnsWidth);
            builder.CloseComponent();
        }

        if (_gridInitialized && VisibleExportButton && TreeListWrapper is not null)
        {
            builder.OpenComponent<DxExportWrapper>(62);
            builder.AddComponentParameter(63, "Grid", TreeListWrapper.TreeList);
            builder.AddComponentParameter(64, "Data", Data);
            builder.CloseComponent();
        }

        // Caller buttons do not depend on the grid, so they appear from the first render.
        if (Buttons is not null)
            builder.AddContent(65, Buttons);

        if (VisibleCreateButton)
        {
            if (string.IsNullOrEmpty(CreateButtonRoles))
            {
                builder.OpenComponent<DxButton>(66);
                builder.AddComponentParameter(67, "data-testid", "create-new-button");
                builder.AddComponentParameter(68, "Click", EventCallback.Factory.Create(this, CreateNewRow));
                builder.AddComponentParameter(69, "RenderStyle", ButtonRenderStyle.Primary);
                builder.AddComponentParameter(70, "SizeMode", SizeMode.Large);
                builder.AddComponentParameter(71, "Text", Resource.Create);
                builder.AddComponentParameter(72, "IconCssClass", "fas fa-add");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<AuthorizeView>(73);
                builder.AddComponentParameter(74, "Roles", CreateButtonRoles);
                // The Authorized fragment ignores the authentication state. No NotAuthorized
                // content is given, so users outside the roles see no create button at all.
                builder.AddAttribute(75, "Authorized", (RenderFragment<AuthenticationState>)(_ => authorized =>
                {
                    authorized.OpenComponent<DxButton>(76);
                    authorized.AddComponentParameter(77, "data-testid", "create-new-button");
                    authorized.AddComponentParameter(78, "Click", EventCallback.Factory.Create(this, CreateNewRow));
                    authorized.AddComponentParameter(79, "RenderStyle", ButtonRenderStyle.Primary);
                    authorized.AddComponentParameter(80, "SizeMode", SizeMode.Large);
                    authorized.AddComponentParameter(81, "Text", Resource.Create);
                    authorized.AddComponentParameter(82, "IconCssClass", "fas fa-add");
                    authorized.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }
}
