namespace SOLNOZO.Shared.Blazor.Models;

/// <summary>
/// One choice of a combo box or checkbox list filter: the text shown and the value filtered by.
/// </summary>
public class FilterDataSourceModel
{
    public string Text { get; set; }
    public object Value { get; set; }
}
