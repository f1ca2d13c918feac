// Stand-in for DevExpress Blazor's splitter: DevExpress Blazor is served by no registry here, so
// the library runs against these flex containers of our own. Panes neither resize nor collapse.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public class DxSplitter : ComponentBase
{
    [Parameter] public string Height { get; set; }
    [Parameter] public string Width { get; set; }
    [Parameter] public Orientation Orientation { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment Panes { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object> Attributes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var style = Attributes != null && Attributes.TryGetValue("style", out var extra) ? extra : null;
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "style", $"display: flex; flex-direction: {(Orientation == Orientation.Vertical ? "column" : "row")}; height: {Height}; width: {Width}; {style}");
        builder.AddContent(4, Panes);
        builder.CloseElement();
    }
}

public class DxSplitterPane : ComponentBase
{
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public string Size { get; set; }
    [Parameter] public bool AllowCollapse { get; set; }
    [Parameter] public bool AllowResize { get; set; }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A hidden pane does not evaluate its content at all.
        if (!Visible)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        // A pane without a size takes the room left and scrolls what does not fit in it.
        builder.AddAttribute(2, "style", Size == null ? "flex: 1; min-height: 0; overflow: auto;" : $"flex: 0 0 {Size};");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
