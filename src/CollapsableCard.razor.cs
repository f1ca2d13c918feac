/*
 * Renders a card whose header link opens and closes the body through Bootstrap's collapse
 * behaviour, driven by data-bs-toggle and an href pointing at the body's id. Collapsed only sets
 * the starting classes and aria-expanded value, and the toggling afterwards happens on the client.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components
{
    public class CollapsableCard : ComponentBase
    {
        [Parameter] public string Header { get; set; }
        [Parameter] public RenderFragment Body { get; set; }
        [Parameter] public bool Collapsed { get; set; } = true;

        /// <summary>
        /// A GUID suffix gives each instance its own id, so several cards on one page don't toggle
        /// each other's bodies. The header id and aria-controls are built from it.
        /// </summary>
        private string panelId = $"collapse-panel-{Guid.NewGuid()}";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card border-0 bg-form-white mt-3");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "card-body");

            builder.OpenElement(4, "a");
            // When Collapsed is true the header gets the collapsed class, which Bootstrap uses to
            // mark the toggle as closed.
            builder.AddAttribute(5, "class", "text-body text-decoration-none " + (Collapsed ? "collapsed" : null));
            builder.AddAttribute(6, "id", panelId + "-header");
            builder.AddAttribute(7, "data-bs-toggle", "collapse");
            builder.AddAttribute(8, "href", "#" + panelId);
            builder.AddAttribute(9, "role", "button");
            // bool.ToString yields True or False, and lowering it gives the true/false values that
            // ARIA expects.
            builder.AddAttribute(10, "aria-expanded", (!Collapsed).ToString().ToLower());
            builder.AddAttribute(11, "aria-controls", panelId);

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col");
            builder.OpenElement(16, "h5");
            builder.AddAttribute(17, "class", "collapsible-title");
            builder.AddContent(18, Header);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "col-auto pt-2");
            builder.OpenElement(21, "span");
            // Both labels are always rendered, and which one is visible is left to stylesheet
            // rules keyed on these classes.
            builder.AddAttribute(22, "class", "uncollapsed-hide collpase-btn");
            builder.AddContent(23, Resource.Expand);
            builder.CloseElement();
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "collapsed-hide collpase-btn");
            builder.AddContent(26, Resource.Collapse);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            // Without show, the collapse class keeps the body hidden, so Collapsed true means the
            // card starts closed.
            builder.AddAttribute(28, "class", "collapsible-body collapse " + (Collapsed ? "" : "show"));
            builder.AddAttribute(29, "id", panelId);
            builder.AddContent(30, Body);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
