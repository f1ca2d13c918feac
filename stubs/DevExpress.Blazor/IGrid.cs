// Stand-in for DevExpress Blazor's grid interfaces: DevExpress Blazor is served by no registry here,
// so the library builds against this replacement. DxGrid and DxTreeList both implement IGrid.
using DevExpress.Data.Filtering;

namespace DevExpress.Blazor;

public interface IGrid
{
    void Reload();
    void AutoFitColumnWidths();
    int GetVisibleRowCount();
    CriteriaOperator GetFilterCriteria();
    void SetFilterCriteria(CriteriaOperator criteria);
    Task StartEditNewRowAsync();
    IReadOnlyList<IGridColumn> GetColumns();
    void BeginUpdate();
    void EndUpdate();
    Task ExportToXlsxAsync(string fileName);
}

public interface IGridColumn
{
    string Caption { get; }
    bool Visible { get; set; }
}

public interface IGridDataColumn : IGridColumn
{
    string FieldName { get; }
}

public interface ITreeListColumn
{
    string Caption { get; }
}
