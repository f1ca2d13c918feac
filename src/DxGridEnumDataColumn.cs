using System;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SOLNOZO.Shared.Blazor.Helpers;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// Grid data column that displays enum values using the localized
/// Display name (returned by <see cref="EnumExtensions.GetLocalizedDisplayName"/>).
/// Falls back to the value's ToString() when no localized name is returned.
/// </summary>
/// <example>
/// using SOLNOZO.Shared.Blazor.Components;
///
/// &lt;DxGrid Data="@data" AllowColumnResize="true"&gt;
///     &lt;Columns&gt;
///         &lt;DxGridEnumDataColumn FieldName="Status" /&gt;
///     &lt;/Columns&gt;
/// &lt;/DxGrid&gt;
/// </example>
public class DxGridEnumDataColumn : DxGridDataColumn
{
    /// <summary>
    /// Left empty so this column emits no markup of its own; the grid renders cells from the
    /// column's parameters, such as the template set below.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();

        // A template supplied by markup is kept; the enum template is only set when none exists
        // and a field is bound.
        if (!string.IsNullOrWhiteSpace(FieldName) && CellDisplayTemplate == null)
        {
            CellDisplayTemplate = CreateCellDisplayTemplate();
        }
    }

    private static RenderFragment<GridDataColumnCellDisplayTemplateContext> CreateCellDisplayTemplate()
        => (context) => builder =>
        {
            // Null-valued and non-enum cells skip the localized lookup and use plain text; a null
            // value leaves the cell with null content.
            var text = context.Value is Enum e ? e.GetLocalizedDisplayName() : null;
            text ??= context.Value?.ToString();

            builder.AddContent(0, text);
        };
}
