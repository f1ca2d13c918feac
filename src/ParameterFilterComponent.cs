using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// A plain container for the page's own parameter filters, shown above the grid.
/// </summary>
public class ParameterFilterComponent : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "parameter-filter");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}
