// Stand-in for DevExpress Blazor's form layout: DevExpress Blazor is served by no registry here, so
// the library runs against these plain containers of our own.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public class DxFormLayout : ComponentBase
{
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", $"dxbl-fl {CssClass}".TrimEnd());
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

public class DxFormLayoutGroup : ComponentBase
{
    /// <summary>
    /// Decoration is accepted but ignored here, so the group renders the same bare div whatever its
    /// value, unlike the real group.
    /// </summary>
    [Parameter] public FormLayoutGroupDecoration Decoration { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dxbl-fl-group");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

public class DxFormLayoutItem : ComponentBase
{
    /// <summary>
    /// ColSpanMd is ignored here, whereas in the real item it sets how many columns the item spans
    /// on medium screens.
    /// </summary>
    [Parameter] public int ColSpanMd { get; set; }
    [Parameter] public RenderFragment<object> ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dxbl-fl-item");
        builder.AddContent(2, ChildContent?.Invoke(null));
        builder.CloseElement();
    }
}
