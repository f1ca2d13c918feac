// Stand-in for DevExpress Blazor's DxGrid: DevExpress Blazor is served by no registry here, so the
// library runs against this replacement. It adds detail rows to what every grid does, and raises
// the grid's own event arguments.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public class DxGrid : GridComponentBase
{
    private readonly HashSet<object> _expandedDetails = [];

    [Parameter] public GridSelectionMode SelectionMode { get; set; }
    [Parameter] public GridColumnResizeMode ColumnResizeMode { get; set; }
    [Parameter] public GridPagerPosition PagerPosition { get; set; }
    [Parameter] public IEnumerable<string> KeyFieldNames { get; set; }
    [Parameter] public bool PageSizeSelectorAllRowsItemVisible { get; set; }
    [Parameter] public RenderFragment<GridDetailRowTemplateContext> DetailRowTemplate { get; set; }
    [Parameter] public GridDetailExpandButtonDisplayMode DetailExpandButtonDisplayMode { get; set; }
    [Parameter] public RenderFragment<GridEditFormTemplateContext> EditFormTemplate { get; set; }
    [Parameter] public EventCallback<GridRowClickEventArgs> RowClick { get; set; }
    [Parameter] public Action<GridCustomizeElementEventArgs> CustomizeElement { get; set; }
    [Parameter] public EventCallback<GridEditStartEventArgs> EditStart { get; set; }
    [Parameter] public Action<GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }
    [Parameter] public EventCallback<GridPersistentLayoutEventArgs> LayoutAutoLoading { get; set; }
    [Parameter] public EventCallback<GridPersistentLayoutEventArgs> LayoutAutoSaving { get; set; }

    public bool IsDetailRowExpanded(int visibleIndex) => _expandedDetails.Contains(KeyOf(ItemAt(visibleIndex)));

    public void ExpandDetailRow(int visibleIndex)
    {
        _expandedDetails.Add(KeyOf(ItemAt(visibleIndex)));
        StateHasChanged();
    }

    public void CollapseDetailRow(int visibleIndex)
    {
        _expandedDetails.Remove(KeyOf(ItemAt(visibleIndex)));
        StateHasChanged();
    }

    private protected override bool SelectionEnabled => SelectionMode != GridSelectionMode.None;
    private protected override bool MultipleSelection => SelectionMode == GridSelectionMode.Multiple;
    private protected override bool HasRowHead => DetailRowTemplate != null && DetailExpandButtonDisplayMode != GridDetailExpandButtonDisplayMode.Never;

    /// <summary>
    /// Only VisibleIndex is filled in. The real event arguments also carry the grid, the clicked
    /// column and the mouse event.
    /// </summary>
    private protected override Task RaiseRowClickAsync(int visibleIndex) => RowClick.InvokeAsync(new GridRowClickEventArgs { VisibleIndex = visibleIndex });

    /// <summary>
    /// The handler is raised here once per data row, with only VisibleIndex set. The real grid
    /// raises it for each kind of element and names that kind in ElementType.
    /// </summary>
    private protected override string RaiseCustomizeRow(int visibleIndex)
    {
        var e = new GridCustomizeElementEventArgs { VisibleIndex = visibleIndex };
        CustomizeElement?.Invoke(e);
        return e.CssClass;
    }

    /// <summary>
    /// The real EditStart can be cancelled through its arguments, but nothing is read back from
    /// them here, so editing always goes on.
    /// </summary>
    private protected override Task RaiseEditStartAsync(object dataItem, bool isNew) => EditStart.InvokeAsync(new GridEditStartEventArgs { DataItem = dataItem, IsNew = isNew });

    private protected override object RaiseCustomizeEditModel(object editModel, object dataItem, bool isNew)
    {
        var e = new GridCustomizeEditModelEventArgs { EditModel = editModel, DataItem = dataItem, IsNew = isNew };
        CustomizeEditModel?.Invoke(e);
        return e.EditModel;
    }

    private protected override async Task<bool> RaiseEditModelSavingAsync(object editModel, object dataItem, bool isNew)
    {
        var e = new GridEditModelSavingEventArgs { EditModel = editModel, DataItem = dataItem, IsNew = isNew };
        await EditModelSaving.InvokeAsync(e);
        return e.Cancel;
    }

    /// <summary>
    /// As with EditStart, any Cancel set on the real deleting arguments is not read back here.
    /// </summary>
    private protected override Task RaiseDataItemDeletingAsync(object dataItem) => DataItemDeleting.InvokeAsync(new GridDataItemDeletingEventArgs { DataItem = dataItem });

    private protected override async Task<PersistentLayout> RaiseLayoutAutoLoadingAsync()
    {
        var e = new GridPersistentLayoutEventArgs { Grid = this };
        await LayoutAutoLoading.InvokeAsync(e);
        return e.Layout;
    }

    private protected override Task RaiseLayoutAutoSavingAsync()
        => LayoutAutoSaving.InvokeAsync(new GridPersistentLayoutEventArgs { Grid = this, Layout = FillLayout(new GridPersistentLayout()) });

    private protected override RenderFragment EditFormContent(object editModel, object dataItem)
        => EditFormTemplate?.Invoke(new GridEditFormTemplateContext { EditModel = editModel, DataItem = dataItem });

    private protected override void RenderRowHead(RenderTreeBuilder builder, GridRow row, int visibleIndex)
    {
        var expanded = _expandedDetails.Contains(KeyOf(row.Item));
        builder.OpenElement(0, "td");
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", "dxbl-grid-detail-toggle");
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create(this, () =>
        {
            if (expanded)
                CollapseDetailRow(visibleIndex);
            else
                ExpandDetailRow(visibleIndex);
        }));
        builder.AddEventStopPropagationAttribute(5, "onclick", true);
        builder.AddContent(6, expanded ? "−" : "+");
        builder.CloseElement();
        builder.CloseElement();
    }

    private protected override void RenderAfterRow(RenderTreeBuilder builder, GridRow row, int visibleIndex, int cellCount)
    {
        if (DetailRowTemplate == null || !_expandedDetails.Contains(KeyOf(row.Item)))
            return;

        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "dxbl-grid-detail-row");
        builder.OpenElement(2, "td");
        builder.AddAttribute(3, "colspan", cellCount);
        builder.AddContent(4, DetailRowTemplate(new GridDetailRowTemplateContext { DataItem = row.Item }));
        builder.CloseElement();
        builder.CloseElement();
    }
}
