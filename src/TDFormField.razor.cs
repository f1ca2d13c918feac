/*
 * Wraps arbitrary editor content in a labelled form-field block. Each render first emits a style
 * block for its CSS classes. It then writes an optional label with a required asterisk, the
 * ChildContent inside an editor div, and, when ValidationField is given, a Blazor
 * ValidationMessage for that field. Required only affects the asterisk; it does not enforce any
 * validation itself.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq.Expressions;
namespace SOLNOZO.Shared.Blazor.Components
{
    public class TDFormField : ComponentBase
    {
        [Parameter]
        public string Label { get; set; } = string.Empty;
        [Parameter]
        public bool Required { get; set; }
        [Parameter]
        public Expression<Func<object>>? ValidationField { get; set; }
        [Parameter]
        public RenderFragment? ChildContent { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            // Every instance emits this same style block, so a form with several fields carries
            // one identical copy per field.
            builder.AddMarkupContent(0, "<style>\r\n    .td-form-field {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 4px;\r\n        margin-bottom: 12px;\r\n    }\r\n\r\n    .td-form-field__label {\r\n        font-weight: 600;\r\n        font-size: 0.95rem;\r\n    }\r\n\r\n    .td-form-field__required {\r\n        color: #dc3545;\r\n        margin-left: 4px;\r\n    }\r\n\r\n    .td-form-field__editor {\r\n        width: 100%;\r\n    }\r\n\r\n    .td-form-field__validation {\r\n        font-size: 0.875rem;\r\n        color: #dc3545;\r\n    }\r\n</style>\r\n\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "td-form-field");
            // A null, empty or whitespace Label drops the whole label element, and with it the
            // asterisk even when Required is true.
            if (!string.IsNullOrWhiteSpace(Label)) {
                builder.OpenElement(3, "label");
                builder.AddAttribute(4, "class", "td-form-field__label");
                builder.AddContent(5, Label);
                if (Required) {
                    builder.AddMarkupContent(6, "<span class=\"td-form-field__required\">*</span>");
                }
                builder.CloseElement();
            }
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "td-form-field__editor");
            // A null ChildContent adds nothing, but the empty editor div is still rendered.
            builder.AddContent(9, ChildContent);
            builder.CloseElement();
            // ValidationMessage reads messages from a cascaded EditContext, so a non-null
            // ValidationField expects the field to sit inside an EditForm.
            if (ValidationField != null) {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "td-form-field__validation");
                builder.OpenComponent<ValidationMessage<object>>(12);
                builder.AddComponentParameter(13, "For", ValidationField);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}
