using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
namespace SOLNOZO.Shared.Blazor.Components
{
    /// <summary>
    /// Page header showing a title, with an optional back button before it when BackPath is set.
    /// </summary>
    public class HeaderComponent : ComponentBase
    {
        [Parameter]
        public string Header { get; set; } = "";
        [Parameter]
        public string? BackPath { get; set; }
        [Inject]
        private NavigationManager NavigationManager { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            // Sequence numbers are fixed per source position so the renderer can diff conditional
            // parts; a new element needs its own unique number.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "padding: 0 0 25px 0; display:flex; align-items:center;");
            __builder.AddAttribute(2, "class", "default-background-color");
            // Both null and empty BackPath hide the button, so callers can pass "" to mean no back
            // navigation.
            if (!string.IsNullOrEmpty(BackPath)) {
                __builder.OpenComponent<DxButton>(3);
                __builder.AddComponentParameter(4, "IconCssClass", (object)"fa-solid fa-chevron-left");
                __builder.AddComponentParameter(5, "RenderStyle", (object)RuntimeHelpers.TypeCheck<ButtonRenderStyle>(ButtonRenderStyle.Primary));
                __builder.AddComponentParameter(6, "SizeMode", (object)RuntimeHelpers.TypeCheck<SizeMode?>(SizeMode.Large));
                // The lambda reads BackPath when clicked, so it navigates to the value current at
                // that time.
                __builder.AddComponentParameter(7, "Click", (object)RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<MouseEventArgs>((object)this, (Action)(() => NavigationManager.NavigateTo(BackPath, false, false)))));
                __builder.CloseComponent();
            }
            __builder.OpenElement(8, "h3");
            // Padding shrinks to 4px next to the button and is 15px when the title stands alone,
            // to keep the title aligned.
            __builder.AddAttribute(9, "style", "margin:0; padding-left: " + (!string.IsNullOrEmpty(BackPath) ? "4px" : "15px") + ";");
            __builder.AddContent(10, Header);
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
