// Stand-in for DevExpress Blazor's DxDropDown: DevExpress Blazor is served by no registry here, so
// the library runs against this replacement. Open, it shows its content in place with a close
// button; positioning is left to the page.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public class DxDropDown : ComponentBase
{
    [Parameter] public bool IsOpen { get; set; }
    [Parameter] public EventCallback<bool> IsOpenChanged { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public DropDownPositionMode PositionMode { get; set; }
    [Parameter] public string PositionTarget { get; set; }
    [Parameter] public string RestrictionTarget { get; set; }
    [Parameter] public DropDownCloseMode CloseMode { get; set; }
    [Parameter] public bool PreventCloseOnPositionTargetClick { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!IsOpen)
            return;

        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", "dxbl-dropdown");
        builder.AddAttribute(3, "style", $"width: {Width};");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "dxbl-dropdown-close");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create(this, () => IsOpenChanged.InvokeAsync(false)));
        builder.AddContent(8, "×");
        builder.CloseElement();
        builder.AddContent(9, ChildContent);
        builder.CloseElement();
    }
}
