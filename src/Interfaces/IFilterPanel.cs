using SOLNOZO.Shared.Blazor.Models;

namespace SOLNOZO.Shared.Blazor.Interfaces;

/// <summary>
/// What a filter item asks of the panel that holds it.
/// </summary>
public interface IFilterPanel
{
    Task RemoveFilter(FilterItemModel filter);
    void BuildFilterCriteria();
}
