using SOLNOZO.Shared.Blazor.Enums;

namespace SOLNOZO.Shared.Blazor.Models;

/// <summary>
/// One active filter of a filter panel: the column it filters, its editor and its value.
/// </summary>
public class FilterItemModel
{
    public string Caption { get; set; }
    public string ColumnKey { get; set; }
    public Type DataType { get; set; }
    public object Value { get; set; }
    public OperatorTypes OperatorType { get; set; }
    public FilterType FilterType { get; set; }
    public List<FilterDataSourceModel> FilterDataSource { get; set; }
    /// <summary>
    /// Only valid filters count when the criteria are built; a filter becomes valid when applied.
    /// </summary>
    public bool IsValid { get; set; }
    /// <summary>
    /// Opens the filter's editor on its next render.
    /// </summary>
    public bool OpenOnLoad { get; set; }
}
