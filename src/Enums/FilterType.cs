namespace SOLNOZO.Shared.Blazor.Enums;

/// <summary>
/// The editor a filter shows. With None the editor follows the column's data type.
/// </summary>
public enum FilterType
{
    None,
    ComboBox,
    CheckBoxList
}
