/*
 * Tree-list data column that shows enum cell values by their localized display name and falls back
 * to ToString. In OnParametersSet it fills in a generated CellDisplayTemplate, but only when a
 * field name is set and no template was supplied.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using SOLNOZO.Shared.Blazor.Helpers;

namespace SOLNOZO.Shared.Blazor.Components;

public class DxTreeListEnumDataColumn : DxTreeListDataColumn
{
	protected override void BuildRenderTree(RenderTreeBuilder builder) { }

	protected override void OnParametersSet()
	{
		base.OnParametersSet();

		// A template supplied by the caller is never replaced, and the column has no template when
		// FieldName is blank.
		if (!string.IsNullOrWhiteSpace(FieldName) && CellDisplayTemplate == null)
		{
			CellDisplayTemplate = CreateCellDisplayTemplate();
		}
	}

	private static RenderFragment<TreeListDataColumnCellDisplayTemplateContext> CreateCellDisplayTemplate()
	{
		return context => (RenderTreeBuilder builder) =>
		{
			// A null localized name falls back to the enum's ToString, a non-enum value uses
			// ToString, and a null value renders nothing.
			var displayText = context.Value is Enum enumValue
				? enumValue.GetLocalizedDisplayName() ?? context.Value?.ToString()
				: context.Value?.ToString();

			builder.AddContent(0, displayText);
		};
	}
}
