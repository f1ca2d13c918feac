namespace SOLNOZO.Shared.Blazor.Enums;

/// <summary>
/// The kind of file the import button accepts.
/// </summary>
public enum FileType
{
    Xlsx,
    Zip
}
