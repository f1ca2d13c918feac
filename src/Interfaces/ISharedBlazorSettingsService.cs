namespace SOLNOZO.Shared.Blazor.Interfaces;

/// <summary>
/// Settings of the app that uses this library. The app registers its implementation, and
/// TDDxGridWrapper hands it to its grid when one is registered.
/// </summary>
public interface ISharedBlazorSettingsService
{
}
