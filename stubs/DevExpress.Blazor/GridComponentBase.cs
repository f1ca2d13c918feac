// Part of the stand-in for DevExpress Blazor (served by no registry here): what DxGrid and
// DxTreeList both do. It reads Data, filters rows by criteria and search text, pages them, draws a
// plain table, selects rows, edits them in an EditForm, keeps a layout and exports to xlsx.
using System.Collections;
using System.Reflection;
using ClosedXML.Excel;
using DevExpress.Data.Filtering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

/// <summary>A row as shown: its item, its depth in a tree and whether it has children.</summary>
internal record GridRow(object Item, int Level = 0, bool HasChildren = false);

/// <summary>
/// This is the shared engine of both grids in this stub. OnParametersSet and Reload copy Data into
/// a list, and GetRows keeps the items that pass the filter criteria and search text, which
/// subclasses may rebuild as tree rows. BuildRenderTree pages those rows into a plain HTML table,
/// and each row's visible index is its position in the full row list rather than on the page.
/// Columns arrive through AddColumn and RemoveColumn, and a layout returned by the loading handler
/// sets page size, filter and each column's visibility by field name. A filter change, a page size
/// change or the EndUpdate that closes the outermost BeginUpdate rerenders and fires the saving
/// handler without awaiting it. Editing works on a shallow clone or a new instance inside an
/// EditForm, and the form closes only on Cancel or a save the handler does not cancel.
/// </summary>
public abstract class GridComponentBase : ComponentBase, IGrid
{
    private static readonly MethodInfo CloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    private readonly List<DxGridColumnBase> _columns = [];
    private readonly List<object> _selected = [];
    private List<object> _items = [];
    private CriteriaOperator _filterCriteria;
    private Dictionary<string, bool> _layoutColumns;
    private int? _pageSize;
    private int _pageIndex;
    private int _updateDepth;
    private string _searchText;
    private bool _autoFit;
    private object _editModel;
    private object _editItem;

    private protected GridComponentBase() { }

    [Parameter] public object Data { get; set; }
    [Parameter] public RenderFragment Columns { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    [Parameter] public bool ShowAllRows { get; set; }
    [Parameter] public bool PagerVisible { get; set; } = true;
    [Parameter] public bool PageSizeSelectorVisible { get; set; }
    [Parameter] public IReadOnlyList<int> PageSizeSelectorItems { get; set; }
    [Parameter] public bool ShowSearchBox { get; set; }
    [Parameter] public bool AllowSelectRowByClick { get; set; }
    [Parameter] public string KeyFieldName { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment CustomValidators { get; set; }
    [Parameter] public EventCallback<object> SelectedDataItemChanged { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<object>> SelectedDataItemsChanged { get; set; }
    // Look and feel settings that a plain HTML table has no use for.
    [Parameter] public bool AllowSort { get; set; }
    [Parameter] public bool ShowFilterRow { get; set; }
    [Parameter] public bool HighlightRowOnHover { get; set; }
    [Parameter] public bool TextWrapEnabled { get; set; }
    [Parameter] public PagerNavigationMode PagerNavigationMode { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    // What each kind of grid raises with its own event arguments.
    private protected abstract bool SelectionEnabled { get; }
    private protected abstract bool MultipleSelection { get; }
    private protected abstract Task RaiseRowClickAsync(int visibleIndex);
    private protected abstract string RaiseCustomizeRow(int visibleIndex);
    private protected abstract Task RaiseEditStartAsync(object dataItem, bool isNew);
    private protected virtual object RaiseCustomizeEditModel(object editModel, object dataItem, bool isNew) => editModel;
    /// <summary>Returns whether the handler cancelled the save.</summary>
    private protected abstract Task<bool> RaiseEditModelSavingAsync(object editModel, object dataItem, bool isNew);
    private protected abstract Task RaiseDataItemDeletingAsync(object dataItem);
    private protected abstract Task<PersistentLayout> RaiseLayoutAutoLoadingAsync();
    private protected abstract Task RaiseLayoutAutoSavingAsync();
    private protected virtual RenderFragment EditFormContent(object editModel, object dataItem) => null;
    private protected virtual bool HasRowHead => false;
    private protected virtual void RenderRowHead(RenderTreeBuilder builder, GridRow row, int visibleIndex) { }
    private protected virtual void RenderAfterRow(RenderTreeBuilder builder, GridRow row, int visibleIndex, int cellCount) { }

    private protected List<object> Items => _items;

    /// <summary>The items that fit the filter criteria and the search text, in order.</summary>
    private protected IEnumerable<object> FittingItems => _items.Where(i => (_filterCriteria?.Fit(i) ?? true) && FitsSearch(i));

    private protected virtual List<GridRow> GetRows() => FittingItems.Select(i => new GridRow(i)).ToList();

    private protected object KeyOf(object item) => string.IsNullOrEmpty(KeyFieldName) ? item : DataAccess.GetValue(item, KeyFieldName);

    private protected object ItemAt(int visibleIndex) => GetRows()[visibleIndex].Item;

    private int CurrentPageSize => _pageSize ?? PageSize;

    private bool FitsSearch(object item) => string.IsNullOrEmpty(_searchText)
        || _columns.OfType<DxDataColumnBase>().Any(c => c.Visible && DataAccess.GetValue(item, c.FieldName)?.ToString()?.Contains(_searchText, StringComparison.CurrentCultureIgnoreCase) == true);

    private List<object> ReadData() => (Data as IEnumerable)?.Cast<object>().ToList() ?? [];

    /// <summary>The handler of LayoutAutoLoading may hand back a saved layout before the first render.</summary>
    protected override async Task OnInitializedAsync()
    {
        var layout = await RaiseLayoutAutoLoadingAsync();
        if (layout != null)
        {
            _pageSize = layout.PageSize > 0 ? layout.PageSize : null;
            _filterCriteria = layout.FilterCriteria;
            _layoutColumns = layout.ColumnVisibility;
            _columns.ForEach(ApplyLayout);
        }
    }

    protected override void OnParametersSet() => _items = ReadData();

    internal void AddColumn(DxGridColumnBase column)
    {
        _columns.Add(column);
        ApplyLayout(column);
        StateHasChanged();
    }

    internal void RemoveColumn(DxGridColumnBase column)
    {
        if (_columns.Remove(column))
            StateHasChanged();
    }

    private void ApplyLayout(DxGridColumnBase column)
    {
        if (column is IGridDataColumn data && data.FieldName != null && _layoutColumns != null && _layoutColumns.TryGetValue(data.FieldName, out var visible))
            data.Visible = visible;
    }

    private protected T FillLayout<T>(T layout) where T : PersistentLayout
    {
        layout.PageSize = CurrentPageSize;
        layout.FilterCriteria = _filterCriteria;
        foreach (var column in _columns.OfType<IGridDataColumn>().Where(c => c.FieldName != null))
            layout.ColumnVisibility[column.FieldName] = column.Visible;
        return layout;
    }

    private void LayoutChanged()
    {
        StateHasChanged();
        _ = RaiseLayoutAutoSavingAsync();
    }

    public void Reload()
    {
        _items = ReadData();
        StateHasChanged();
    }

    /// <summary>Nothing is measured in plain HTML: the table is let to size its columns to their content.</summary>
    public void AutoFitColumnWidths()
    {
        _autoFit = true;
        StateHasChanged();
    }

    /// <summary>
    /// This completes at once because Data is copied synchronously in OnParametersSet and Reload,
    /// so unlike DevExpress there is never a pending load to wait for.
    /// </summary>
    public Task WaitForDataLoadAsync() => Task.CompletedTask;

    public int GetVisibleRowCount() => GetRows().Count;

    public CriteriaOperator GetFilterCriteria() => _filterCriteria;

    public void SetFilterCriteria(CriteriaOperator criteria)
    {
        _filterCriteria = criteria;
        _pageIndex = 0;
        LayoutChanged();
    }

    public IReadOnlyList<IGridColumn> GetColumns() => _columns.Cast<IGridColumn>().ToList();

    public void BeginUpdate() => _updateDepth++;

    public void EndUpdate()
    {
        if (--_updateDepth <= 0)
        {
            _updateDepth = 0;
            LayoutChanged();
        }
    }

    public Task StartEditNewRowAsync() => StartEditAsync(null);

    private async Task StartEditAsync(object dataItem)
    {
        var isNew = dataItem == null;
        await RaiseEditStartAsync(dataItem, isNew);
        var itemType = Data?.GetType().GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
        var model = isNew ? Activator.CreateInstance(itemType) : CloneMethod.Invoke(dataItem, null);
        _editModel = RaiseCustomizeEditModel(model, dataItem, isNew);
        _editItem = dataItem;
        StateHasChanged();
    }

    private async Task SaveEditAsync()
    {
        if (!await RaiseEditModelSavingAsync(_editModel, _editItem, _editItem == null))
            _editModel = _editItem = null;
    }

    public Task ExportToXlsxAsync(string fileName)
    {
        var columns = _columns.OfType<DxDataColumnBase>().Where(c => c.Visible).ToList();
        var rows = GetRows();
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Data");
        for (var c = 0; c < columns.Count; c++)
        {
            sheet.Cell(1, c + 1).Value = columns[c].Caption;
            for (var r = 0; r < rows.Count; r++)
            {
                var value = DataAccess.GetValue(rows[r].Item, columns[c].FieldName);
                sheet.Cell(r + 2, c + 1).Value = value switch
                {
                    null => Blank.Value,
                    Enum or Guid => value.ToString(),
                    _ => XLCellValue.FromObject(value)
                };
            }
        }
        // The workbook is written to the server's file system at fileName plus .xlsx, relative to
        // the working directory when the name has no folder. DevExpress instead sends the file to
        // the browser as a download.
        workbook.SaveAs(fileName + ".xlsx");
        return Task.CompletedTask;
    }

    private async Task OnRowClickAsync(int visibleIndex, object item)
    {
        await RaiseRowClickAsync(visibleIndex);
        if (!AllowSelectRowByClick || !SelectionEnabled)
            return;

        // A single selection moves to the clicked row; a multiple one toggles it.
        if (!MultipleSelection)
            _selected.Clear();
        if (!_selected.Remove(item))
            _selected.Add(item);
        await SelectedDataItemChanged.InvokeAsync(_selected.FirstOrDefault());
        await SelectedDataItemsChanged.InvokeAsync(_selected.ToList());
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var rows = GetRows();
        var columns = _columns.Where(c => c.Visible).ToList();
        var pageSize = ShowAllRows || CurrentPageSize <= 0 ? Math.Max(rows.Count, 1) : CurrentPageSize;
        var pageCount = Math.Max(1, (rows.Count + pageSize - 1) / pageSize);
        _pageIndex = Math.Min(_pageIndex, pageCount - 1);

        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", $"dxbl-grid {CssClass}".TrimEnd());

        builder.OpenComponent<CascadingValue<GridComponentBase>>(3);
        builder.AddComponentParameter(4, "Value", this);
        builder.AddComponentParameter(5, "IsFixed", true);
        builder.AddComponentParameter(6, "ChildContent", Columns);
        builder.CloseComponent();

        if (_editModel != null)
            RenderEditForm(builder);

        if (ShowSearchBox)
        {
            builder.OpenElement(7, "input");
            builder.AddAttribute(8, "type", "search");
            builder.AddAttribute(9, "class", "dxbl-grid-search");
            builder.AddAttribute(10, "value", _searchText);
            builder.AddAttribute(11, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                _searchText = e.Value?.ToString();
                _pageIndex = 0;
            }));
            builder.CloseElement();
        }

        builder.OpenElement(12, "table");
        builder.AddAttribute(13, "class", _autoFit ? "dxbl-grid-table dxbl-grid-autofit" : "dxbl-grid-table");
        builder.AddAttribute(14, "style", _autoFit ? "width: auto; table-layout: auto;" : "width: 100%;");
        builder.OpenElement(15, "thead");
        builder.OpenElement(16, "tr");
        if (HasRowHead)
            builder.AddMarkupContent(17, "<th></th>");
        foreach (var column in columns)
        {
            builder.OpenElement(18, "th");
            if (column is DxGridCommandColumn { NewButtonVisible: true })
                builder.AddContent(19, CommandButton("New", StartEditNewRowAsync));
            else
                builder.AddContent(20, column.Caption);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "tbody");
        for (var i = _pageIndex * pageSize; i < Math.Min(rows.Count, (_pageIndex + 1) * pageSize); i++)
        {
            var visibleIndex = i;
            var row = rows[i];
            builder.OpenElement(22, "tr");
            // Each rendered row raises the customize hook once per render and takes the returned
            // class. DevExpress raises CustomizeElement for other elements as well, such as
            // headers and cells, which this stub never does.
            builder.AddAttribute(23, "class", $"{RaiseCustomizeRow(visibleIndex)} {(_selected.Contains(row.Item) ? "dxbl-grid-selected-row" : "")}".Trim());
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create(this, () => OnRowClickAsync(visibleIndex, row.Item)));
            if (HasRowHead)
                RenderRowHead(builder, row, visibleIndex);
            foreach (var column in columns)
            {
                builder.OpenElement(25, "td");
                if (column is DxDataColumnBase data)
                {
                    var value = DataAccess.GetValue(row.Item, data.FieldName);
                    var template = data.CellTemplate(row.Item, value);
                    if (template != null)
                        builder.AddContent(26, template);
                    else
                        builder.AddContent(27, value?.ToString());
                }
                else if (column is DxGridCommandColumn command)
                {
                    if (command.EditButtonVisible)
                        builder.AddContent(28, CommandButton("Edit", () => StartEditAsync(row.Item)));
                    if (command.DeleteButtonVisible)
                        builder.AddContent(29, CommandButton("Delete", () => RaiseDataItemDeletingAsync(row.Item)));
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            RenderAfterRow(builder, row, visibleIndex, columns.Count + (HasRowHead ? 1 : 0));
        }
        builder.CloseElement();
        builder.CloseElement();

        if (PagerVisible && !ShowAllRows)
            RenderPager(builder, pageCount);
        builder.CloseElement();
    }

    private RenderFragment CommandButton(string text, Func<Task> action) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create(this, action));
        // The row below must not take the button's click as its own.
        builder.AddEventStopPropagationAttribute(3, "onclick", true);
        builder.AddContent(4, text);
        builder.CloseElement();
    };

    private void RenderPager(RenderTreeBuilder builder, int pageCount)
    {
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "dxbl-pager");
        if (PageSizeSelectorVisible && PageSizeSelectorItems != null)
        {
            builder.OpenElement(32, "select");
            builder.AddAttribute(33, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                _pageSize = int.Parse(e.Value.ToString());
                _pageIndex = 0;
                LayoutChanged();
            }));
            foreach (var size in PageSizeSelectorItems)
            {
                builder.OpenElement(34, "option");
                builder.AddAttribute(35, "value", size);
                builder.AddAttribute(36, "selected", size == CurrentPageSize);
                builder.AddContent(37, size);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (pageCount > 1)
        {
            builder.AddContent(38, CommandButton("‹", () => { _pageIndex = Math.Max(0, _pageIndex - 1); return Task.CompletedTask; }));
            builder.AddContent(39, $" {_pageIndex + 1} / {pageCount} ");
            builder.AddContent(40, CommandButton("›", () => { _pageIndex++; return Task.CompletedTask; }));
        }
        builder.CloseElement();
    }

    private void RenderEditForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(41);
        builder.AddComponentParameter(42, "Model", _editModel);
        builder.AddComponentParameter(43, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveEditAsync));
        builder.AddComponentParameter(44, "ChildContent", (RenderFragment<EditContext>)(context => form =>
        {
            form.OpenComponent<DataAnnotationsValidator>(45);
            form.CloseComponent();
            form.AddContent(46, CustomValidators);
            var template = EditFormContent(_editModel, _editItem);
            if (template != null)
                form.AddContent(47, template);
            else
                RenderDefaultEditors(form);
            form.OpenElement(48, "button");
            form.AddAttribute(49, "type", "submit");
            form.AddContent(50, "Save");
            form.CloseElement();
            form.AddContent(51, CommandButton("Cancel", () =>
            {
                _editModel = _editItem = null;
                return Task.CompletedTask;
            }));
        }));
        builder.CloseComponent();
    }

    /// <summary>Without a template, each visible data column of the item gets a text input.</summary>
    private void RenderDefaultEditors(RenderTreeBuilder form)
    {
        var model = _editModel;
        foreach (var column in _columns.OfType<DxDataColumnBase>().Where(c => c.Visible))
        {
            var property = model.GetType().GetProperty(column.FieldName);
            if (property == null)
                continue;
            form.OpenElement(52, "label");
            form.AddContent(53, column.Caption);
            form.OpenElement(54, "input");
            form.AddAttribute(55, "value", property.GetValue(model)?.ToString());
            form.AddAttribute(56, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                var text = e.Value?.ToString();
                var value = string.IsNullOrEmpty(text) ? null : DataAccess.ConvertTo(text, type);
                if (value == null || type.IsInstanceOfType(value))
                    property.SetValue(model, value);
            }));
            form.CloseElement();
            form.CloseElement();
        }
    }
}
