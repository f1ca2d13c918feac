// Stand-in for DevExpress Blazor's DxButton: DevExpress Blazor is served by no registry here, so
// the library runs against this plain HTML button of our own.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public class DxButton : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public string IconCssClass { get; set; }
    [Parameter] public ButtonRenderStyle RenderStyle { get; set; }
    /// <summary>
    /// RenderStyleMode and SizeMode are accepted but never change the markup here, unlike the real
    /// button, whose look depends on them.
    /// </summary>
    [Parameter] public ButtonRenderStyleMode RenderStyleMode { get; set; }
    [Parameter] public SizeMode? SizeMode { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible)
            return;

        builder.OpenElement(0, "button");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "type", "button");
        builder.AddAttribute(3, "class", $"dxbl-btn dxbl-btn-{RenderStyle.ToString().ToLowerInvariant()} {CssClass}".TrimEnd());
        builder.AddAttribute(4, "disabled", !Enabled);
        builder.AddAttribute(5, "onclick", Click);
        if (!string.IsNullOrEmpty(IconCssClass))
        {
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", IconCssClass);
            builder.CloseElement();
        }
        if (ChildContent != null)
            builder.AddContent(8, ChildContent);
        else
            builder.AddContent(9, Text);
        builder.CloseElement();
    }
}
