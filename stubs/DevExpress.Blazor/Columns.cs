// Stand-in for DevExpress Blazor's grid and tree-list columns: DevExpress Blazor is served by no
// registry here, so the library runs against these. A column renders nothing itself; it registers
// with the grid that cascades around it, and the grid draws its cells.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor;

public abstract class DxGridColumnBase : ComponentBase, IGridColumn, IDisposable
{
    private protected DxGridColumnBase() { }

    [CascadingParameter] private protected GridComponentBase Owner { get; set; }

    [Parameter] public string Caption { get; set; }
    [Parameter] public bool Visible { get; set; } = true;

    protected override void OnInitialized() => Owner?.AddColumn(this);

    public void Dispose() => Owner?.RemoveColumn(this);
}

public abstract class DxDataColumnBase : DxGridColumnBase, IGridDataColumn
{
    private protected DxDataColumnBase() { }

    [Parameter] public string FieldName { get; set; }

    protected override void OnParametersSet() => Caption ??= FieldName;

    /// <summary>The cell's template for the item, or null for the value's text.</summary>
    internal abstract RenderFragment CellTemplate(object item, object value);
}

public class DxGridDataColumn : DxDataColumnBase
{
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }

    internal override RenderFragment CellTemplate(object item, object value)
        => CellDisplayTemplate?.Invoke(new GridDataColumnCellDisplayTemplateContext { DataItem = item, Value = value });
}

public class DxTreeListDataColumn : DxDataColumnBase, ITreeListColumn
{
    [Parameter] public RenderFragment<TreeListDataColumnCellDisplayTemplateContext> CellDisplayTemplate { get; set; }

    internal override RenderFragment CellTemplate(object item, object value)
        => CellDisplayTemplate?.Invoke(new TreeListDataColumnCellDisplayTemplateContext { DataItem = item, Value = value });
}

public class DxGridCommandColumn : DxGridColumnBase
{
    [Parameter] public bool NewButtonVisible { get; set; } = true;
    [Parameter] public bool EditButtonVisible { get; set; } = true;
    [Parameter] public bool DeleteButtonVisible { get; set; } = true;
}
