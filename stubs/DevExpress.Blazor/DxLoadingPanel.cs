// Stand-in for DevExpress Blazor's DxLoadingPanel: DevExpress Blazor is served by no registry here,
// so the library runs against this replacement that shows its Text over the content while Visible.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public class DxLoadingPanel : ComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public bool IsContentBlocked { get; set; }
    [Parameter] public bool ApplyBackgroundShading { get; set; }
    [Parameter] public bool IndicatorAreaVisible { get; set; }
    [Parameter] public string Text { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "position: relative;");
        builder.AddContent(2, ChildContent);
        if (Visible)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "dxbl-loading-panel");
            builder.AddAttribute(5, "style", "position: absolute; inset: 0;");
            builder.AddContent(6, Text);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
