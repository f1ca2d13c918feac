namespace SOLNOZO.Shared.Blazor.Enums;

/// <summary>
/// The kinds of column data that a filter builds its criteria and editor for.
/// </summary>
public enum DataTypes
{
    Text,
    Numeric,
    DateTime,
    Bool,
    TimeSpan,
    Guid,
    Enum
}
