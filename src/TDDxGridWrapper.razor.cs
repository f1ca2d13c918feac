/*
 * Wraps a DevExpress grid component, DxGridWrapper, in a column layout with an optional header, an
 * optional parameter-filter area and a vertical splitter holding a toolbar pane above a grid pane.
 * Most parameters and events pass straight through to the inner grid. The toolbar holds a filter
 * panel, a record count and edit-columns, import, export and create buttons. The toolbar pane
 * stays hidden until the first render has finished and the grid reference has been captured. The
 * filter panel's choices merge explicit FilterConfigurations with lists built from
 * GridColumnFilterAttribute on TItem's properties, filled with distinct values from Data. After
 * the grid loads a saved layout, the next OnAfterRender converts the stored filter values to the
 * property types, sets them back on the grid and recounts the visible rows.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using SOLNOZO.Shared.Blazor.Attributes;
using SOLNOZO.Shared.Blazor.Enums;
using SOLNOZO.Shared.Blazor.Interfaces;
using SOLNOZO.Shared.Blazor.Models;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// TItem's public properties are read by reflection in three places: attribute-based filter lists,
/// distinct option values, and the type map used to convert saved filter values.
/// </summary>
public class TDDxGridWrapper<TItem> : ComponentBase
{
    private IEnumerable<TItem> _data;
    /// <summary>
    /// Set by the Data setter when a different reference arrives and cleared in OnAfterRender once
    /// the filter panel's lists are rebuilt. It stays set while the filter panel reference is still
    /// null.
    /// </summary>
    private bool _dataChanged = false;
    /// <summary>
    /// Captured from the toolbar render. It is null until _gridInitialized has let the filter panel
    /// render.
    /// </summary>
    private FilterPanelComponent filter;

    [Parameter]
    public bool LoadingPanelVisible { get; set; } = false;
    [Parameter]
    public RenderFragment ParameterFilterComponent { get; set; } = null;
    [Parameter]
    public RenderFragment CustomValidators { get; set; } = null;

    [Parameter]
    public string CssClass { get; set; } = "grid-size";

    /// <summary>
    /// When non-null it replaces Data as the grid's data. The record count, the export button and
    /// the filter option lists still read Data.
    /// </summary>
    [Parameter]
    public object DataSource { get; set; }

    [Parameter]
    public IEnumerable<TItem> Data
    {
        get
        {
            return _data;
        }
        set
        {
            // This is a reference comparison. Assigning the same collection instance after its
            // contents have changed leaves _dataChanged untouched, so the filter lists are not
            // rebuilt.
            if (_data != value)
            {
                _data = value;
                _dataChanged = true;
            }

            // Parameters are reassigned on each parent render, so Count() enumerates the whole
            // sequence every time. Assigning null keeps the previous count. While the grid holds a
            // filter, the count is the grid's own and is taken after it draws the new rows.
            if (_data != null && Grid?.Grid?.GetFilterCriteria() is null)
            {
                _visibleRowCount = _data.Count();
            }
        }
    }

    [Parameter] public string Name { get; set; }

    [Parameter] public RenderFragment Columns { get; set; }

    [Parameter]
    public GridColumnResizeMode ColumnResizeMode { get; set; }

    [Parameter]
    public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; } = null;

    [Parameter]
    public RenderFragment<TItem> DetailRowTemplate { get; set; } = null;

    [Parameter]
    public GridDetailExpandButtonDisplayMode DetailExpandButtonDisplayMode { get; set; } = GridDetailExpandButtonDisplayMode.Always;

    [Parameter]
    public string Header { get; set; } = "";

    [Parameter]
    public bool VisibleParameterFilterComponent { get; set; } = false;

    [Parameter]
    public bool VisibleCreateButton { get; set; } = true;

    [Parameter]
    public bool VisibleExportButton { get; set; } = true;

    [Parameter]
    public bool VisibleEditColumnsButton { get; set; } = true;

    [Parameter]
    public bool VisibleImportButton { get; set; } = false;

    [Parameter]
    public bool VisiblePageSizeSelector { get; set; } = true;

    [Parameter]
    public bool ShowAllRows { get; set; } = false;

    [Parameter]
    public bool PageSizeSelectorAllRowsItemVisible { get; set; } = false;

    /// <summary>
    /// These are page sizes offered by the grid's selector. PageSize defaults to 10, which is one
    /// of these entries.
    /// </summary>
    [Parameter]
    public IReadOnlyList<int> PageSizeSelectorItems { get; set; } = [10, 20, 50, 100];

    [Parameter]
    public int PageSize { get; set; } = 10;

    [Parameter]
    public bool VisibleAddFilterButton { get; set; } = true;

    [Parameter]
    public FileType ImportFileType { get; set; } = FileType.Xlsx;

    [Parameter]
    public string KeyFieldName { get; set; }

    [Parameter]
    public IEnumerable<string> KeyFieldNames { get; set; }

    [Parameter]
    public GridSelectionMode SelectionMode { get; set; } = GridSelectionMode.None;

    [Parameter]
    public bool LeftChevronVisible { get; set; } = false;

    [Parameter]
    public bool ToggleDetailOnRowClick { get; set; } = true;

    /// <summary>
    /// Keyed by property name. An entry here wins over an attribute-derived entry with the same key
    /// in _effectiveFilterConfigurations.
    /// </summary>
    [Parameter]
    public Dictionary<string, (FilterType FilterType, List<FilterDataSourceModel> DataSource)> FilterConfigurations { get; set; }

    /// <summary>
    /// These are plain delegates, not EventCallbacks, so invoking them does not make the receiving
    /// component re-render by itself.
    /// </summary>
    [Parameter] public Action<GridCustomizeElementEventArgs> OnCustomizeGridElement { get; set; }
    [Parameter] public Action<GridCustomizeEditModelEventArgs> OnCustomizeEditModel { get; set; }
    [Parameter] public bool AllowEdit { get; set; } = true;

    [Parameter]
    public EventCallback FilterApplied { get; set; }


    [Parameter] public EventCallback<InputFileChangeEventArgs> ImportFileSelected { get; set; }

    [Parameter]
    public EventCallback<GridRowClickEventArgs> RowClick { get; set; }

    /// <summary>
    /// Each of these handlers passes the grid's arguments unchanged to the matching parent
    /// callback. An EventCallback with no delegate completes without doing anything.
    /// </summary>
    private async Task OnRowClick(GridRowClickEventArgs e)
    {
        await RowClick.InvokeAsync(e);
    }

    [Parameter]
    public EventCallback<object> SelectedDataItemChanged { get; set; }
    private async Task OnSelectedDataItemChanged(object e)
    {
        await SelectedDataItemChanged.InvokeAsync(e);
    }
    [Parameter]
    public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }

    private async Task OnSelectedDataItemsChanged(IReadOnlyList<object> e)
    {
        await SelectedDataItemsChanged.InvokeAsync(e);
    }

    [Parameter]
    public EventCallback<GridEditStartEventArgs> EditStart { get; set; }

    private async Task OnEditStart(GridEditStartEventArgs e)
    {
        await EditStart.InvokeAsync(e);
    }

    [Parameter]
    public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }

    private async Task OnModelSaving(GridEditModelSavingEventArgs e)
    {
        await EditModelSaving.InvokeAsync(e);
    }

    [Parameter]
    public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }

    private async Task OnDataItemDeleting(GridDataItemDeletingEventArgs e)
    {
        await DataItemDeleting.InvokeAsync(e);
    }

    [Parameter] public bool ShowSearchBox { get; set; } = true;


    [Parameter]
    public string LocalStorageKey { get; set; }

    /// <summary>
    /// Set only on the first OnAfterRender. The toolbar pane, the filter panel, the record count
    /// and saved-filter handling all wait for it.
    /// </summary>
    private bool _gridInitialized = false;
    /// <summary>
    /// Shows the toolbar pane only after initialization, and only when at least one of the five
    /// toolbar features is turned on.
    /// </summary>
    private bool _showToolbarPane => _gridInitialized && (VisibleAddFilterButton || VisibleEditColumnsButton || VisibleImportButton || VisibleExportButton || VisibleCreateButton);

    [Parameter]
    public bool AddDetailRowExpandButton { get; set; } = true;

    /// <summary>
    /// Captured when the grid renders. Grid.Grid is the object whose filter criteria, visible row
    /// count and new-row editing this class reads and drives.
    /// </summary>
    public DxGridWrapper Grid { get; set; }

    /// <summary>
    /// Adapts the typed TItem template to the grid's context-based template. A row whose DataItem
    /// is not a TItem renders nothing, and the property is null when no template is set.
    /// </summary>
    private RenderFragment<GridDetailRowTemplateContext> DetailRowTemplateProxy
    {
        get
        {
            return DetailRowTemplate != null
        ? (GridDetailRowTemplateContext detailContext) => (RenderTreeBuilder builder) =>
        {
            if (detailContext.DataItem is TItem item)
            {
                DetailRowTemplate(item)(builder);
            }
        }
        : null;
        }
    }

    [Inject] private NavigationManager NavigationManager { get; set; }


    [Parameter] public string BackPath { get; set; } = "";

    /// <summary>
    /// Resolved by hand in OnInitialized instead of injecting the settings service itself.
    /// </summary>
    [Inject] private IServiceProvider _serviceProvider { get; set; }

    private ISharedBlazorSettingsService _gridSettingsService;

    /// <summary>
    /// The numeric arguments are render-tree sequence numbers. Each call site keeps a fixed number,
    /// even inside conditional blocks, because the renderer diffs successive renders by them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style>\r\n    .td-grid-wrapper-pane {\r\n        background-color: white;\r\n    }\r\n\r\n    .dxbl-row {\r\n        margin: auto !important;\r\n        display: flex !important;\r\n        gap: 5px !important;\r\n        align-items: center !important;\r\n    }\r\n</style>\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "style", "height: 100%; display: flex;  flex-direction: column;");

        if (!string.IsNullOrEmpty(Header))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "display: flex; background-color: #F6F8FB; align-items: self-start;");
            builder.OpenComponent<HeaderComponent>(5);
            builder.AddComponentParameter(6, "Header", Header);
            // The header gets a back path only when LeftChevronVisible is true. Otherwise it gets
            // null, whatever BackPath holds.
            builder.AddComponentParameter(7, "BackPath", LeftChevronVisible ? BackPath : null);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (VisibleParameterFilterComponent)
        {
            builder.OpenComponent<ParameterFilterComponent>(8);
            // The RenderFragment parameter of the same name becomes the child content of the
            // ParameterFilterComponent component.
            builder.AddAttribute(9, "ChildContent", (RenderFragment)(content => content.AddContent(10, ParameterFilterComponent)));
            builder.CloseComponent();
        }

        builder.OpenComponent<DxSplitter>(11);
        builder.AddComponentParameter(12, "Height", "100%");
        builder.AddComponentParameter(13, "Width", "100%");
        builder.AddComponentParameter(14, "Orientation", Orientation.Vertical);
        builder.AddComponentParameter(15, "CssClass", "td-grid-wrapper-splitter");
        builder.AddComponentParameter(16, "style", "flex: 1;");
        // The panes are a method-group fragment, so BuildSplitterPanes runs again each time the
        // splitter renders its panes.
        builder.AddAttribute(17, "Panes", (RenderFragment)BuildSplitterPanes);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildSplitterPanes(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxSplitterPane>(0);
        // The toolbar pane is a fixed 38px strip that cannot be collapsed or resized, and it is
        // hidden while _showToolbarPane is false.
        builder.AddComponentParameter(1, "Visible", _showToolbarPane);
        builder.AddComponentParameter(2, "Size", "38px");
        builder.AddComponentParameter(3, "AllowCollapse", false);
        builder.AddComponentParameter(4, "AllowResize", false);
        builder.AddComponentParameter(5, "CssClass", "splitter-pane-no-padding default-background-color");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();

        builder.OpenComponent<DxSplitterPane>(7);
        builder.AddComponentParameter(8, "CssClass", "td-grid-wrapper-pane");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)BuildGrid);
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display: flex; align-items: center; gap: 5px; height: 100%;");

        // The filter panel needs Grid.Grid, which exists only once the grid has rendered, so the
        // panel waits for _gridInitialized.
        if (_gridInitialized)
        {
            builder.OpenComponent<FilterPanelComponent>(2);
            builder.AddComponentParameter(3, "Grid", Grid.Grid);
            builder.AddComponentParameter(4, "ItemType", typeof(TItem));
            builder.AddComponentParameter(5, "Visible", VisibleAddFilterButton);
            // _effectiveFilterConfigurations is a computed property. Each toolbar render runs the
            // reflection scan and the distinct-value pass over Data again.
            builder.AddComponentParameter(6, "FilterConfigurations", _effectiveFilterConfigurations);
            builder.AddComponentParameter(7, "OnFilterApplied", EventCallback.Factory.Create(this, OnFilterApplied));
            // This reference lets OnAfterRender and ApplySavedFilterCriteria reach the panel.
            builder.AddComponentReferenceCapture(8, value => filter = (FilterPanelComponent)value);
            builder.CloseComponent();
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "style", "margin-left: auto; display: flex; gap: 5px; align-items: center;");
        builder.OpenComponent<DxFormLayout>(11);
        builder.AddComponentParameter(12, "CssClass", "dx-form-layout-style");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)BuildToolbarButtons);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildToolbarButtons(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "margin-left: auto; display: flex; gap: 5px; align-items: center;");

        if (_gridInitialized)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "style", "font-weight: bold;");
            builder.AddContent(4, Resource.Records);
            builder.AddContent(5, ": ");
            // Shows the Data count set by the Data setter when no filter is active, or the grid's
            // own count from CountVisibleRows.
            builder.AddContent(6, _visibleRowCount);
            builder.CloseElement();
        }

        builder.OpenComponent<DxEditColumnsWrapper>(7);
        builder.AddComponentParameter(8, "VisibleEditColumnsButton", VisibleEditColumnsButton);
        builder.AddComponentParameter(9, "Grid", Grid.Grid);
        builder.CloseComponent();

        builder.OpenComponent<DxImportWrapper>(10);
        builder.AddComponentParameter(11, "VisibleImportButton", VisibleImportButton);
        builder.AddComponentParameter(12, "ImportFileType", ImportFileType);
        builder.AddComponentParameter(13, "ImportFileSelected", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnImportSelectedFile));
        builder.CloseComponent();

        builder.OpenComponent<DxExportWrapper>(14);
        builder.AddComponentParameter(15, "Grid", Grid.Grid);
        // Export receives Data even when DataSource is what the grid displays.
        builder.AddComponentParameter(16, "Data", Data);
        builder.AddComponentParameter(17, "VisibleExportButton", VisibleExportButton);
        builder.CloseComponent();

        builder.OpenComponent<DxButton>(18);
        builder.AddComponentParameter(19, "Visible", VisibleCreateButton);
        builder.AddComponentParameter(20, "data-testid", "create-new-button");
        builder.AddComponentParameter(21, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNewRow));
        builder.AddComponentParameter(22, "RenderStyle", ButtonRenderStyle.Primary);
        builder.AddComponentParameter(23, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(24, "Text", Resource.Create);
        builder.AddComponentParameter(25, "IconCssClass", "fas fa-add");
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildGrid(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DxGridWrapper>(0);
        builder.AddComponentParameter(1, "Name", Name);
        builder.AddComponentParameter(2, "ToggleDetailOnRowClick", ToggleDetailOnRowClick);
        builder.AddComponentParameter(3, "LoadingPanelVisible", LoadingPanelVisible);
        // DataSource takes priority. Data is used only when DataSource is null.
        builder.AddComponentParameter(4, "Data", DataSource ?? Data);
        builder.AddComponentParameter(5, "EditStart", EventCallback.Factory.Create<GridEditStartEventArgs>(this, OnEditStart));
        builder.AddComponentParameter(6, "EditModelSaving", EventCallback.Factory.Create<GridEditModelSavingEventArgs>(this, OnModelSaving));
        builder.AddComponentParameter(7, "DataItemDeleting", EventCallback.Factory.Create<GridDataItemDeletingEventArgs>(this, OnDataItemDeleting));
        builder.AddComponentParameter(8, "RowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, OnRowClick));
        builder.AddComponentParameter(9, "ColumnResizeMode", ColumnResizeMode);
        builder.AddComponentParameter(10, "ShowAllRows", ShowAllRows);
        builder.AddComponentParameter(11, "PageSize", PageSize);
        builder.AddComponentParameter(12, "VisiblePageSizeSelector", VisiblePageSizeSelector);
        builder.AddComponentParameter(13, "PageSizeSelectorAllRowsItemVisible", PageSizeSelectorAllRowsItemVisible);
        builder.AddComponentParameter(14, "PageSizeSelectorItems", PageSizeSelectorItems);
        builder.AddComponentParameter(15, "LocalStorageKey", LocalStorageKey);
        // The handler only sets _pendingFilterInit. The saved criteria are reworked in the next
        // OnAfterRender, not inside the grid's callback.
        builder.AddComponentParameter(16, "OnLayoutLoadeded", new EventHandler(OnGridLayoutLoaded));
        builder.AddComponentParameter(17, "CssClass", CssClass);
        builder.AddComponentParameter(18, "AllowEdit", AllowEdit);
        builder.AddComponentParameter(19, "ShowSearchBox", ShowSearchBox);
        builder.AddComponentParameter(20, "SelectionMode", SelectionMode);
        builder.AddComponentParameter(21, "SelectedDataItemChanged", EventCallback.Factory.Create<object>(this, OnSelectedDataItemChanged));
        builder.AddComponentParameter(22, "SelectedDataItemsChanged", EventCallback.Factory.Create<IReadOnlyList<object>>(this, OnSelectedDataItemsChanged));
        builder.AddComponentParameter(23, "DetailRowTemplate", DetailRowTemplateProxy);
        builder.AddComponentParameter(24, "DetailExpandButtonDisplayMode", DetailExpandButtonDisplayMode);
        builder.AddComponentParameter(25, "AddDetailRowExpandButton", AddDetailRowExpandButton);
        builder.AddComponentParameter(26, "KeyFieldName", KeyFieldName);
        builder.AddComponentParameter(27, "KeyFieldNames", KeyFieldNames);
        builder.AddComponentParameter(28, "SettingsService", _gridSettingsService);
        // The wrapping lambdas give the grid a non-null delegate even when the parent supplied
        // none; the null-conditional call skips the missing one.
        builder.AddComponentParameter(29, "OnCustomizeGridElement", new Action<GridCustomizeElementEventArgs>(e => OnCustomizeGridElement?.Invoke(e)));
        builder.AddComponentParameter(30, "OnCustomizeEditModel", new Action<GridCustomizeEditModelEventArgs>(e => OnCustomizeEditModel?.Invoke(e)));
        builder.AddComponentParameter(31, "CustomValidators", CustomValidators);
        builder.AddAttribute(32, "Columns", (RenderFragment)(content => content.AddContent(33, Columns)));
        // The grid always gets a non-null edit-form fragment. It renders nothing while the
        // parent's EditFormTemplate is null.
        builder.AddAttribute(34, "EditFormTemplate", (RenderFragment<GridEditFormTemplateContext>)(editFormContext => content =>
        {
            if (EditFormTemplate != null)
            {
                content.AddContent(35, EditFormTemplate(editFormContext));
            }
        }));
        // Assigns Grid after the grid component is created. The first OnAfterRender then
        // re-renders so that toolbar parts depending on Grid.Grid can appear.
        builder.AddComponentReferenceCapture(36, value => Grid = (DxGridWrapper)value);
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // GetService returns null when no ISharedBlazorSettingsService is registered, so the grid
        // may receive a null SettingsService.
        _gridSettingsService = _serviceProvider.GetService<ISharedBlazorSettingsService>();
    }

    /// <summary>
    /// Merges the two sources, and explicit entries win on a key clash. For example, explicit
    /// {Status} plus attribute-based {Status, Region} gives Status from FilterConfigurations and
    /// Region from the attributes. A new dictionary is built only when both sources exist;
    /// otherwise the one present, which may be the parent's own instance, or null is returned.
    /// </summary>
    private Dictionary<string, (FilterType FilterType, List<FilterDataSourceModel> DataSource)> _effectiveFilterConfigurations
    {
        get
        {
            var attributeFilters = InitializeFilterConfigurationsFromAttributes();

            if (FilterConfigurations == null)
                return attributeFilters;

            if (attributeFilters == null)
                return FilterConfigurations;

            var configs = new Dictionary<string, (FilterType, List<FilterDataSourceModel>)>(FilterConfigurations);
            foreach (var af in attributeFilters)
            {
                if (!configs.ContainsKey(af.Key))
                    configs.Add(af.Key, af.Value);
            }
            return configs;
        }
    }

    /// <summary>
    /// For each property, a directly typed GridColumnFilterAttribute is tried first. Failing that,
    /// any attribute whose type name is GridColumnFilterAttribute is read by reflection for
    /// FilterType and DataSourceProperty. A property is added only when its option list is
    /// non-empty.
    /// </summary>
    private Dictionary<string, (FilterType FilterType, List<FilterDataSourceModel> DataSource)> InitializeFilterConfigurationsFromAttributes()
    {
        var filterConfigurations = new Dictionary<string, (FilterType FilterType, List<FilterDataSourceModel> DataSource)>();

        var properties = typeof(TItem).GetProperties();

        foreach (var property in properties)
        {
            var filterAttribute = property.GetCustomAttribute<GridColumnFilterAttribute>();

            if (filterAttribute != null)
            {
                // DataSourceProperty lets the options come from another property of TItem. When it
                // is null, the filtered property supplies its own values.
                var dataSourcePropertyName = filterAttribute.DataSourceProperty ?? property.Name;
                var dataSource = ExtractDistinctValues(dataSourcePropertyName);

                if (dataSource != null && dataSource.Any())
                {
                    filterConfigurations.Add(property.Name, (filterAttribute.FilterType, dataSource));
                }
            }
            else
            {
                // This matches by type name alone, so a same-named attribute type from another
                // namespace or assembly is also picked up.
                var filterAttributeObj = property.GetCustomAttributes()
                    .FirstOrDefault(a => a.GetType().Name == "GridColumnFilterAttribute");

                if (filterAttributeObj != null)
                {
                    var filterTypeProp = filterAttributeObj.GetType().GetProperty("FilterType");
                    var dataSourceProp = filterAttributeObj.GetType().GetProperty("DataSourceProperty");

                    if (filterTypeProp != null)
                    {
                        var filterType = filterTypeProp.GetValue(filterAttributeObj);
                        var dataSourcePropertyName = (dataSourceProp?.GetValue(filterAttributeObj) as string) ?? property.Name;
                        var dataSource = ExtractDistinctValues(dataSourcePropertyName);

                        if (filterType != null && dataSource != null && dataSource.Any())
                        {
                            // The foreign FilterType value is matched to this FilterType by its
                            // ToString text. A value that parses to no member is skipped without
                            // error.
                            if (Enum.TryParse<FilterType>(filterType.ToString(), out var filterTypeEnum))
                            {
                                filterConfigurations.Add(property.Name, (filterTypeEnum, dataSource));
                            }
                        }
                    }
                }
            }
        }

        // Returns null instead of an empty dictionary, and _effectiveFilterConfigurations tests
        // for null.
        return filterConfigurations.Any() ? filterConfigurations : null;
    }

    /// <summary>
    /// Builds sorted, distinct option strings from one property across Data. For example, values
    /// "b", null, "a", "b" and "" give [a, b], with Text and Value both set to the string. The
    /// strings are compared as text, so 10 sorts before 9. It returns null for null or empty Data,
    /// an unknown property name, or any exception thrown while reading values.
    /// </summary>
    private List<FilterDataSourceModel> ExtractDistinctValues(string propertyName)
    {
        if (Data == null || !Data.Any())
            return null;

        try
        {
            var property = typeof(TItem).GetProperty(propertyName);
            if (property == null)
                return null;

            return Data
                .Select(item => property.GetValue(item))
                .Where(value => value != null && !string.IsNullOrEmpty(value.ToString()))
                .Select(value => value.ToString())
                .Distinct()
                .OrderBy(x => x)
                .Select(x => new FilterDataSourceModel { Text = x, Value = x })
                .ToList();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// On the first render this only sets _gridInitialized and re-renders, so the toolbar can now
    /// use the captured Grid. Later renders rebuild the filter lists after a data change.
    /// </summary>
    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            _gridInitialized = true;
            StateHasChanged();
        }
        else if (_dataChanged && _gridInitialized && filter != null)
        {
            // Cleared before the refresh, so the rebuild runs once per new Data reference.
            _dataChanged = false;
            filter.UpdateFilterDataSources(_effectiveFilterConfigurations);
            if (Grid.Grid.GetFilterCriteria() is not null)
            {
                // While a filter is active, the Data setter skips counting. The grid's own count
                // is taken here without awaiting, because OnAfterRender is synchronous. The result
                // shows in a later render.
                _ = CountVisibleRows();
            }
        }
        // Runs after every render, but acts only once the layout flag, initialization, the filter
        // panel and the grid are all in place.
        ApplySavedFilterCriteria();
    }

    /// <summary>
    /// Set by the grid's layout-loaded handler and cleared by ApplySavedFilterCriteria, so saved
    /// criteria are processed once per load.
    /// </summary>
    private bool _pendingFilterInit = false;

    /// <summary>
    /// Written by the Data setter when no filter is active and by CountVisibleRows otherwise. The
    /// toolbar shows it.
    /// </summary>
    private int _visibleRowCount = 0;

    /// <summary>
    /// Bound to the Create button. It opens the grid's editor for a new row.
    /// </summary>
    Task CreateNewRow()
    {
        return Grid.Grid.StartEditNewRowAsync();
    }

    void OnGridLayoutLoaded(object sender, EventArgs args)
    {
        _pendingFilterInit = true;
    }

    private async Task OnImportSelectedFile(InputFileChangeEventArgs e)
    {
        await ImportFileSelected.InvokeAsync(e);
    }

    /// <summary>
    /// The count is shown before the page is notified.
    /// </summary>
    private async Task OnFilterApplied()
    {
        await CountVisibleRows();
        // The parent's FilterApplied is optional, and the count has already been refreshed by this
        // point.
        if (FilterApplied.HasDelegate)
        {
            await FilterApplied.InvokeAsync();
        }
    }

    /// <summary>
    /// Order matters here. The first re-render and the yield let the grid apply the new filter or
    /// rows before its visible rows are counted. The second re-render shows that count.
    /// </summary>
    private async Task CountVisibleRows()
    {
        await InvokeAsync(StateHasChanged);

        await Task.Yield();

        // The grid's count after the first re-render has let it apply the current filter and rows.
        _visibleRowCount = Grid.Grid.GetVisibleRowCount();

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The flag is cleared first, so the re-renders started here and by CountVisibleRows don't run
    /// this again. The grid's saved criteria get their constant values converted to TItem's
    /// property types, are set back, and the rows are recounted. filter.InitFilter() then decides
    /// whether another render is needed.
    /// </summary>
    public void ApplySavedFilterCriteria()
    {
        if (_pendingFilterInit && _gridInitialized && filter != null && Grid?.Grid != null)
        {
            _pendingFilterInit = false;

            var criteria = Grid.Grid.GetFilterCriteria();
            if (criteria != null)
            {
                // Maps each property name to its type with Nullable unwrapped, so an int? property
                // maps to int.
                var propertyTypes = typeof(TItem).GetProperties()
                    .ToDictionary(p => p.Name, p => Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                FixCriteriaValueTypes(criteria, propertyTypes);
                Grid.Grid.SetFilterCriteria(criteria);
                _ = CountVisibleRows();
            }

            if (filter.InitFilter())
            {
                StateHasChanged();
            }
        }
    }

    /// <summary>
    /// Walks a filter tree recursively and rewrites OperandValue constants in place. Groups and
    /// unary operators recurse. A binary comparison between a property and a constant converts the
    /// constant, in either operand order. In and Between convert their listed values and bounds.
    /// Other node types, and property names not in the map, are left unchanged.
    /// </summary>
    private static void FixCriteriaValueTypes(DevExpress.Data.Filtering.CriteriaOperator node, Dictionary<string, Type> propertyTypes)
    {
        switch (node)
        {
            case DevExpress.Data.Filtering.GroupOperator group:
                foreach (var operand in group.Operands)
                    FixCriteriaValueTypes(operand, propertyTypes);
                break;

            case DevExpress.Data.Filtering.BinaryOperator binary:
                if (binary.LeftOperand is DevExpress.Data.Filtering.OperandProperty leftProp
                    && binary.RightOperand is DevExpress.Data.Filtering.OperandValue rightVal
                    && propertyTypes.TryGetValue(leftProp.PropertyName, out var propType))
                {
                    // Example: a saved Age = 30 whose 30 is a decimal becomes the int 30 when Age
                    // is an int or int? property.
                    rightVal.Value = ConvertCriteriaValue(rightVal.Value, propType);
                }
                else if (binary.RightOperand is DevExpress.Data.Filtering.OperandProperty rightProp
                    && binary.LeftOperand is DevExpress.Data.Filtering.OperandValue leftVal
                    && propertyTypes.TryGetValue(rightProp.PropertyName, out var rightPropType))
                {
                    leftVal.Value = ConvertCriteriaValue(leftVal.Value, rightPropType);
                }
                else
                {
                    // Neither operand pair is a property and a constant, so both sides are
                    // searched for nested comparisons.
                    FixCriteriaValueTypes(binary.LeftOperand, propertyTypes);
                    FixCriteriaValueTypes(binary.RightOperand, propertyTypes);
                }
                break;

            case DevExpress.Data.Filtering.InOperator inOp:
                if (inOp.LeftOperand is DevExpress.Data.Filtering.OperandProperty inProp
                    && propertyTypes.TryGetValue(inProp.PropertyName, out var inPropType))
                {
                    // Only constant entries of the list are converted. Any other operand in the
                    // list is kept as it is.
                    foreach (var operand in inOp.Operands)
                    {
                        if (operand is DevExpress.Data.Filtering.OperandValue inVal)
                            inVal.Value = ConvertCriteriaValue(inVal.Value, inPropType);
                    }
                }
                break;

            case DevExpress.Data.Filtering.BetweenOperator between:
                if (between.TestExpression is DevExpress.Data.Filtering.OperandProperty betweenProp
                    && propertyTypes.TryGetValue(betweenProp.PropertyName, out var betweenPropType))
                {
                    if (between.BeginExpression is DevExpress.Data.Filtering.OperandValue beginVal)
                        beginVal.Value = ConvertCriteriaValue(beginVal.Value, betweenPropType);
                    if (between.EndExpression is DevExpress.Data.Filtering.OperandValue endVal)
                        endVal.Value = ConvertCriteriaValue(endVal.Value, betweenPropType);
                }
                break;

            case DevExpress.Data.Filtering.UnaryOperator unary:
                FixCriteriaValueTypes(unary.Operand, propertyTypes);
                break;
        }
    }

    /// <summary>
    /// Converts only two kinds of value. A decimal is cast to int, long, short, byte, double or
    /// float, which drops the fraction for integer targets, so 2.7 becomes 2. A DateTime becomes
    /// its TimeOfDay for TimeSpan, so 08:30 on any date gives 08:30:00. An out-of-range integer
    /// cast throws OverflowException, which is caught and returns the value unchanged. Any other
    /// pairing also comes back unchanged.
    /// </summary>
    private static object ConvertCriteriaValue(object value, Type targetType)
    {
        if (value == null)
            return null;

        try
        {
            if (value is decimal dec)
            {
                if (targetType == typeof(int)) return (int)dec;
                if (targetType == typeof(long)) return (long)dec;
                if (targetType == typeof(short)) return (short)dec;
                if (targetType == typeof(byte)) return (byte)dec;
                if (targetType == typeof(double)) return (double)dec;
                if (targetType == typeof(float)) return (float)dec;
            }

            if (value is DateTime dateTimeValue)
            {
                if (targetType == typeof(TimeSpan))
                    return dateTimeValue.TimeOfDay;
            }

            return value;
        }
        catch
        {
            return value;
        }
    }
}
