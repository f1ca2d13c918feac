// Stand-in for DevExpress Blazor's grid event arguments, template contexts and saved layouts:
// DevExpress Blazor is served by no registry here, so the library runs against these, which hold
// only the members that are read.
using DevExpress.Data.Filtering;

namespace DevExpress.Blazor;

/// <summary>
/// These are plain property bags with no behaviour. Init-only members carry the row index, data
/// item, edit model or new-row flag into a handler, and the settable ones (Cancel, CssClass,
/// EditModel and Layout) carry the handler's answer back.
/// </summary>
public class GridRowClickEventArgs { public int VisibleIndex { get; init; } }

public class TreeListRowClickEventArgs { public int VisibleIndex { get; init; } }

public class GridCustomizeElementEventArgs
{
    public int VisibleIndex { get; init; }
    public string CssClass { get; set; }
}

public class TreeListCustomizeElementEventArgs
{
    public int VisibleIndex { get; init; }
    public string CssClass { get; set; }
}

public class GridEditStartEventArgs
{
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
}

public class TreeListEditStartEventArgs
{
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
}

public class GridCustomizeEditModelEventArgs
{
    public object EditModel { get; set; }
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
}

public class GridEditModelSavingEventArgs
{
    public object EditModel { get; init; }
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
    public bool Cancel { get; set; }
}

public class TreeListEditModelSavingEventArgs
{
    public object EditModel { get; init; }
    public object DataItem { get; init; }
    public bool IsNew { get; init; }
    public bool Cancel { get; set; }
}

public class GridDataItemDeletingEventArgs { public object DataItem { get; init; } }

public class TreeListDataItemDeletingEventArgs { public object DataItem { get; init; } }

public class GridEditFormTemplateContext
{
    public object EditModel { get; init; }
    public object DataItem { get; init; }
}

public class GridDetailRowTemplateContext { public object DataItem { get; init; } }

public class GridDataColumnCellDisplayTemplateContext
{
    public object Value { get; init; }
    public object DataItem { get; init; }
}

public class TreeListDataColumnCellDisplayTemplateContext
{
    public object Value { get; init; }
    public object DataItem { get; init; }
}

/// <summary>What a grid keeps between visits: page size, filter and which columns show.</summary>
public abstract class PersistentLayout
{
    public int PageSize { get; set; }
    public CriteriaOperator FilterCriteria { get; set; }
    public Dictionary<string, bool> ColumnVisibility { get; set; } = [];
}

public class GridPersistentLayout : PersistentLayout { }

public class TreeListPersistentLayout : PersistentLayout { }

public class GridPersistentLayoutEventArgs
{
    public GridPersistentLayout Layout { get; set; }
    public DxGrid Grid { get; init; }
}

public class TreeListPersistentLayoutEventArgs
{
    public TreeListPersistentLayout Layout { get; set; }
    public DxTreeList TreeList { get; init; }
}
