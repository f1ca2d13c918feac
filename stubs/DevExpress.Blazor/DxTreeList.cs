// Stand-in for DevExpress Blazor's DxTreeList: DevExpress Blazor is served by no registry here, so
// the library runs against this replacement. It builds the hierarchy from KeyFieldName and
// ParentKeyFieldName on top of what every grid does, and raises the tree list's own event arguments.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public class DxTreeList : GridComponentBase
{
    private readonly HashSet<object> _expanded = [];
    private readonly HashSet<object> _collapsed = [];

    [Parameter] public string ParentKeyFieldName { get; set; }
    [Parameter] public bool AutoExpandAllNodes { get; set; }
    [Parameter] public TreeListSelectionMode SelectionMode { get; set; }
    [Parameter] public TreeListColumnResizeMode ColumnResizeMode { get; set; }
    [Parameter] public TreeListPagerPosition PagerPosition { get; set; }
    [Parameter] public EventCallback<TreeListRowClickEventArgs> RowClick { get; set; }
    [Parameter] public Action<TreeListCustomizeElementEventArgs> CustomizeElement { get; set; }
    [Parameter] public EventCallback<TreeListEditStartEventArgs> EditStart { get; set; }
    [Parameter] public EventCallback<TreeListEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<TreeListDataItemDeletingEventArgs> DataItemDeleting { get; set; }
    [Parameter] public EventCallback<TreeListPersistentLayoutEventArgs> LayoutAutoLoading { get; set; }
    [Parameter] public EventCallback<TreeListPersistentLayoutEventArgs> LayoutAutoSaving { get; set; }

    public new IReadOnlyList<ITreeListColumn> GetColumns() => base.GetColumns().OfType<ITreeListColumn>().ToList();

    public bool IsRowExpanded(int visibleIndex) => IsExpanded(KeyOf(ItemAt(visibleIndex)));

    public void ExpandRow(int visibleIndex)
    {
        var key = KeyOf(ItemAt(visibleIndex));
        _collapsed.Remove(key);
        _expanded.Add(key);
        StateHasChanged();
    }

    public void CollapseRow(int visibleIndex)
    {
        var key = KeyOf(ItemAt(visibleIndex));
        _expanded.Remove(key);
        _collapsed.Add(key);
        StateHasChanged();
    }

    private bool IsExpanded(object key) => AutoExpandAllNodes ? !_collapsed.Contains(key) : _expanded.Contains(key);

    private bool IsHierarchy => !string.IsNullOrEmpty(KeyFieldName) && !string.IsNullOrEmpty(ParentKeyFieldName);

    /// <summary>
    /// Roots are the items whose parent is not found. A fitting item is shown with all its
    /// ancestors, and children only under an expanded parent.
    /// </summary>
    private protected override List<GridRow> GetRows()
    {
        if (!IsHierarchy)
            return base.GetRows();

        var byKey = new Dictionary<object, object>();
        foreach (var item in Items)
        {
            if (KeyOf(item) is { } key)
                byKey.TryAdd(key, item);
        }
        object ParentOf(object item) => DataAccess.GetValue(item, ParentKeyFieldName) is { } parentKey && byKey.TryGetValue(parentKey, out var parent) ? parent : null;

        var shown = new HashSet<object>(ReferenceEqualityComparer.Instance);
        foreach (var item in FittingItems)
        {
            for (var node = item; node != null && shown.Add(node); node = ParentOf(node)) { }
        }
        var children = Items.Where(shown.Contains).ToLookup(ParentOf);

        var rows = new List<GridRow>();
        void Add(object item, int level)
        {
            var itemChildren = children[item];
            rows.Add(new GridRow(item, level, itemChildren.Any()));
            if (IsExpanded(KeyOf(item)))
            {
                foreach (var child in itemChildren)
                    Add(child, level + 1);
            }
        }
        foreach (var root in children[null])
            Add(root, 0);
        return rows;
    }

    private protected override bool SelectionEnabled => true;
    private protected override bool MultipleSelection => SelectionMode == TreeListSelectionMode.Multiple;
    private protected override bool HasRowHead => IsHierarchy;

    /// <summary>
    /// Only VisibleIndex is filled in. The real event arguments also carry the tree list, the
    /// clicked column and the mouse event.
    /// </summary>
    private protected override Task RaiseRowClickAsync(int visibleIndex) => RowClick.InvokeAsync(new TreeListRowClickEventArgs { VisibleIndex = visibleIndex });

    /// <summary>
    /// The handler is raised here once per data row, with only VisibleIndex set, whereas the real
    /// tree list raises it for each kind of element.
    /// </summary>
    private protected override string RaiseCustomizeRow(int visibleIndex)
    {
        var e = new TreeListCustomizeElementEventArgs { VisibleIndex = visibleIndex };
        CustomizeElement?.Invoke(e);
        return e.CssClass;
    }

    /// <summary>
    /// Nothing is read back from the arguments here, so a Cancel that the real tree list would
    /// honour has no effect.
    /// </summary>
    private protected override Task RaiseEditStartAsync(object dataItem, bool isNew) => EditStart.InvokeAsync(new TreeListEditStartEventArgs { DataItem = dataItem, IsNew = isNew });

    private protected override async Task<bool> RaiseEditModelSavingAsync(object editModel, object dataItem, bool isNew)
    {
        var e = new TreeListEditModelSavingEventArgs { EditModel = editModel, DataItem = dataItem, IsNew = isNew };
        await EditModelSaving.InvokeAsync(e);
        return e.Cancel;
    }

    /// <summary>
    /// Any Cancel set on the deleting arguments is not read back here.
    /// </summary>
    private protected override Task RaiseDataItemDeletingAsync(object dataItem) => DataItemDeleting.InvokeAsync(new TreeListDataItemDeletingEventArgs { DataItem = dataItem });

    private protected override async Task<PersistentLayout> RaiseLayoutAutoLoadingAsync()
    {
        var e = new TreeListPersistentLayoutEventArgs { TreeList = this };
        await LayoutAutoLoading.InvokeAsync(e);
        return e.Layout;
    }

    private protected override Task RaiseLayoutAutoSavingAsync()
        => LayoutAutoSaving.InvokeAsync(new TreeListPersistentLayoutEventArgs { TreeList = this, Layout = FillLayout(new TreeListPersistentLayout()) });

    /// <summary>The first cell indents the row by its depth and toggles a parent's children.</summary>
    private protected override void RenderRowHead(RenderTreeBuilder builder, GridRow row, int visibleIndex)
    {
        builder.OpenElement(0, "td");
        builder.AddAttribute(1, "style", $"padding-left: {row.Level * 20}px;");
        if (row.HasChildren)
        {
            var expanded = IsExpanded(KeyOf(row.Item));
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "dxbl-treelist-toggle");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, () =>
            {
                if (expanded)
                    CollapseRow(visibleIndex);
                else
                    ExpandRow(visibleIndex);
            }));
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddContent(7, expanded ? "▾" : "▸");
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
