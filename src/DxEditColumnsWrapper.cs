/*
 * Renders a column chooser for a grid the host passes in: a button toggles a drop-down that holds
 * one checkbox per grid column, each bound to that column's Visible flag. The button's click and
 * the drop-down's own IsOpenChanged both write one private flag, so closing from either side keeps
 * them in step. Ticking a box goes through SetColumnVisible, which changes the column inside a
 * grid update and can refit the widths afterwards. When VisibleEditColumnsButton is false, nothing
 * renders.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// Column chooser: a button that opens a drop-down with a checkbox per column of the grid.
/// </summary>
public class DxEditColumnsWrapper : ComponentBase
{
	/// <summary>
	/// The drop-down's open state. The button toggles it, and the drop-down overwrites it with the
	/// value it reports when it closes itself.
	/// </summary>
	private bool _dropDownClick;

	[Parameter]
	public IGrid Grid { get; set; }

	[Parameter]
	public bool AutoFitColumnsWidth { get; set; }

	[Parameter]
	public bool VisibleEditColumnsButton { get; set; } = true;

	/// <summary>
	/// Each instance gets its own GUID-suffixed id, so several choosers on one page never position
	/// on each other's button.
	/// </summary>
	private string _dropDownId { get; } = $"dropdown-edit-columns-containters-{Guid.NewGuid()}";

	/// <summary>
	/// The id in CSS selector form, which is what PositionTarget expects.
	/// </summary>
	private string _dropDownIdWithMark => "#" + _dropDownId;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		if (!VisibleEditColumnsButton)
			return;

		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "id", _dropDownId);
		builder.OpenComponent<DxButton>(2);
		builder.AddComponentParameter(3, "data-testid", "edit-columns-button");
		builder.AddComponentParameter(4, "Text", Resource.Columns);
		// The button toggles the flag rather than setting it to true, so a second click closes the
		// drop-down. PreventCloseOnPositionTargetClick stops the drop-down from also reacting to
		// that same click.
		builder.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
		{
			_dropDownClick = !_dropDownClick;
		}));
		builder.AddComponentParameter(6, "IconCssClass", "fa-solid fa-table-columns");
		builder.AddComponentParameter(7, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(8, "SizeMode", SizeMode.Large);
		builder.AddComponentParameter(9, "RenderStyleMode", ButtonRenderStyleMode.Outline);
		builder.CloseComponent();
		builder.CloseElement();

		builder.OpenComponent<DxDropDown>(10);
		builder.AddComponentParameter(11, "data-testid", "edit-columns-dropdown");
		builder.AddComponentParameter(12, "Width", "300px");
		builder.AddComponentParameter(13, "PositionMode", DropDownPositionMode.Bottom);
		builder.AddComponentParameter(14, "PositionTarget", _dropDownIdWithMark);
		builder.AddComponentParameter(15, "CloseMode", DropDownCloseMode.Close);
		builder.AddComponentParameter(16, "PreventCloseOnPositionTargetClick", true);
		builder.AddComponentParameter(17, "IsOpen", _dropDownClick);
		builder.AddComponentParameter(18, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value =>
		{
			_dropDownClick = value;
		}));
		builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
		{
			// The columns are read every time the content renders, so the checkboxes follow
			// visibility changes made elsewhere. The caption becomes each checkbox's label.
			foreach (var column in Grid.GetColumns())
			{
				content.OpenComponent<DxCheckBox<bool>>(20);
				content.AddComponentParameter(21, "Checked", column.Visible);
				content.AddComponentParameter(22, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => SetColumnVisible(column, value)));
				content.AddAttribute(23, "ChildContent", (RenderFragment)(label => label.AddContent(24, column.Caption)));
				content.CloseComponent();
			}
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// The change is made inside an update, so the grid redraws and saves its layout once.
	/// </summary>
	private void SetColumnVisible(IGridColumn column, bool visible)
	{
		Grid.BeginUpdate();
		column.Visible = visible;
		Grid.EndUpdate();

		// Fitting runs after EndUpdate, so the widths are measured against the new set of visible
		// columns.
		if (AutoFitColumnsWidth)
			Grid.AutoFitColumnWidths();
	}
}
