/*
 * Renders a page header bar: a flex row holding an optional DevExpress back button and an h3
 * title. The button appears only when BackPath is set, and clicking it navigates to that path
 * through the injected NavigationManager. The title's left padding shrinks when the button sits
 * beside it.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
namespace SOLNOZO.Shared.Blazor.Components
{
    public class HeaderComponent : ComponentBase
    {
        [Parameter]
        public string Header { get; set; } = "";
        [Parameter]
        public string? BackPath { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "padding: 0 0 25px 0; display:flex; align-items:center;");
            builder.AddAttribute(2, "class", "default-background-color");
            // Null and empty BackPath both hide the button. The click lambda reads BackPath when
            // clicked, not when rendered.
            if (!string.IsNullOrEmpty(BackPath)) {
                // The button block uses sequence numbers 3–7, so the h3 keeps 8 whether or not the
                // button renders, and the render diff can still match it.
                builder.OpenComponent<DxButton>(3);
                builder.AddComponentParameter(4, "IconCssClass", "fa-solid fa-chevron-left");
                builder.AddComponentParameter(5, "RenderStyle", ButtonRenderStyle.Primary);
                builder.AddComponentParameter(6, "SizeMode", SizeMode.Large);
                builder.AddComponentParameter(7, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigationManager.NavigateTo(BackPath)));
                builder.CloseComponent();
            }
            builder.OpenElement(8, "h3");
            // With a back button the gap is "4px", because the button already provides spacing.
            // Without one it is "15px".
            builder.AddAttribute(9, "style", "margin:0; padding-left: " + (!string.IsNullOrEmpty(BackPath) ? "4px" : "15px") + ";");
            builder.AddContent(10, Header);
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
