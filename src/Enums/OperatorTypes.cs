using System.ComponentModel.DataAnnotations;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Enums;

/// <summary>
/// How a filter compares its value. Equal comes first, so an unknown operator falls back to it.
/// </summary>
public enum OperatorTypes
{
    [Display(Name = nameof(Resource.Equal), ResourceType = typeof(Resource))]
    Equal,
    [Display(Name = nameof(Resource.Less), ResourceType = typeof(Resource))]
    Less,
    [Display(Name = nameof(Resource.LessOrEqual), ResourceType = typeof(Resource))]
    LessOrEqual,
    [Display(Name = nameof(Resource.Greater), ResourceType = typeof(Resource))]
    Greater,
    [Display(Name = nameof(Resource.GreaterOrEqual), ResourceType = typeof(Resource))]
    GreaterOrEqual,
    [Display(Name = nameof(Resource.Range), ResourceType = typeof(Resource))]
    Range
}
