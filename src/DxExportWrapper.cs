/*
 * Renders an export button for the host's grid. The button stays disabled until the separate Data
 * parameter holds at least one row. Clicking it asks the grid to export itself to xlsx, with the
 * localized Export text passed as the file name.
 */
using System.Collections;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// Export button: writes the grid's visible columns and rows to an xlsx file.
/// </summary>
public class DxExportWrapper : ComponentBase
{
	[Parameter]
	public IGrid Grid { get; set; }

	[Parameter]
	public object Data { get; set; }

	[Parameter]
	public bool VisibleExportButton { get; set; } = true;

	/// <summary>
	/// There is nothing to export while Data holds no rows.
	/// </summary>
	private bool HasRows => Data is IEnumerable rows && rows.Cast<object>().Any();

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!VisibleExportButton)
			return;

		builder.OpenComponent<DxButton>(0);
		builder.AddComponentParameter(1, "data-testid", "export-button");
		builder.AddComponentParameter(2, "Text", Resource.Export);
		// A null Data, or one that isn't a sequence, also disables the button. Data is enumerated
		// on every render, up to its first item.
		builder.AddComponentParameter(3, "Enabled", HasRows);
		builder.AddComponentParameter(4, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => Grid.ExportToXlsxAsync(Resource.Export)));
		builder.AddComponentParameter(5, "IconCssClass", "fa-solid fa-file-excel");
		builder.AddComponentParameter(6, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(7, "SizeMode", SizeMode.Large);
		builder.AddComponentParameter(8, "RenderStyleMode", ButtonRenderStyleMode.Outline);
		builder.CloseComponent();
	}
}
