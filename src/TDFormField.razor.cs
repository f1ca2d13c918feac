using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Linq.Expressions;
namespace SOLNOZO.Shared.Blazor.Components
{
    /// <summary>
    /// Form field wrapper: an optional label with a required marker, the editor content, and an
    /// optional validation message.
    /// </summary>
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
        protected override void BuildRenderTree(RenderTreeBuilder __builder) {
            // The style block is emitted by every instance, so several fields on one page repeat
            // the same rules.
            __builder.AddMarkupContent(0, "<style>\r\n    .td-form-field {\r\n        display: flex;\r\n        flex-direction: column;\r\n        gap: 4px;\r\n        margin-bottom: 12px;\r\n    }\r\n\r\n    .td-form-field__label {\r\n        font-weight: 600;\r\n        font-size: 0.95rem;\r\n    }\r\n\r\n    .td-form-field__required {\r\n        color: #dc3545;\r\n        margin-left: 4px;\r\n    }\r\n\r\n    .td-form-field__editor {\r\n        width: 100%;\r\n    }\r\n\r\n    .td-form-field__validation {\r\n        font-size: 0.875rem;\r\n        color: #dc3545;\r\n    }\r\n</style>\r\n\r\n");
            __builder.OpenElement(1, "div");
            __builder.AddAttribute(2, "class", "td-form-field");
            // A null, empty or whitespace label drops the whole label element, and with it the
            // required marker.
            if (!string.IsNullOrWhiteSpace(Label)) {
                __builder.OpenElement(3, "label");
                __builder.AddAttribute(4, "class", "td-form-field__label");
                __builder.AddContent(5, Label);
                // Required only adds the asterisk; it enforces no validation itself.
                if (Required) {
                    __builder.AddMarkupContent(6, "<span class=\"td-form-field__required\">*</span>");
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "td-form-field__editor");
            __builder.AddContent(9, ChildContent);
            __builder.CloseElement();
            // Validation messages appear only when ValidationField is given; it must point to a
            // model member known to the surrounding edit context.
            if (ValidationField != null) {
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "td-form-field__validation");
                // The expression is typed as object, so the message component is built with T as
                // object.
                __Blazor.TD.Shared.Blazor.Components.TDFormField.TypeInference.CreateValidationMessage_0<object>(__builder, 12, 13, ValidationField);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
namespace __Blazor.TD.Shared.Blazor.Components.TDFormField {
    #pragma warning disable 1591
    file static class TypeInference {
        /// <summary>
        /// Generic helper that opens ValidationMessage&lt;T&gt; and passes the expression as its
        /// For parameter, using the two given sequence numbers.
        /// </summary>
        public static void CreateValidationMessage_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<T>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<T>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 1591
}
