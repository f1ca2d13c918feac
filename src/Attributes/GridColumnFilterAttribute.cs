using SOLNOZO.Shared.Blazor.Enums;

namespace SOLNOZO.Shared.Blazor.Attributes;

/// <summary>
/// Gives a property's column a filter with choices taken from the distinct values of the property,
/// or of DataSourceProperty when set.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class GridColumnFilterAttribute : Attribute
{
    public GridColumnFilterAttribute(FilterType filterType)
    {
        FilterType = filterType;
    }

    public FilterType FilterType { get; }

    public string DataSourceProperty { get; set; }
}
