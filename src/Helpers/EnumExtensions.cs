using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SOLNOZO.Shared.Blazor.Helpers;

public static class EnumExtensions
{
    /// <summary>
    /// The member's [Display] name, localized through its ResourceType; null when the member has
    /// no [Display] attribute.
    /// </summary>
    public static string GetLocalizedDisplayName(this Enum value)
    {
        return value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>()?.GetName();
    }
}
