/*
 * Renders an import button that opens a dropdown holding a file-select button and a hidden
 * InputFile, then passes chosen files to the parent. The field _dropDownClick holds the dropdown's
 * open state, and three places write it: the outer button's toggle, the dropdown's IsOpenChanged
 * and OnImportFileSelected. The inline script defines a global function that ImportData calls over
 * JS interop to click the hidden input by id. Once the parent's ImportFileSelected has run, the
 * state is cleared so the dropdown closes.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SOLNOZO.Shared.Blazor.Enums;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

public class DxImportWrapper : ComponentBase
{
	/// <summary>
	/// Open state of the dropdown, bound to IsOpen on each render.
	/// </summary>
	private bool _dropDownClick;

	[Inject]
	private IJSRuntime JSRuntime { get; set; } = default!;

	[Parameter]
	public bool VisibleImportButton { get; set; }

	[Parameter]
	public FileType ImportFileType { get; set; }

	[Parameter]
	public EventCallback<InputFileChangeEventArgs> ImportFileSelected { get; set; }

	/// <summary>
	/// A new Guid per instance keeps the id unique when several wrappers share a page, so each
	/// dropdown anchors to its own button.
	/// </summary>
	private string _dropDownId { get; } = $"dropdown-edit-columns-containters-{Guid.NewGuid()}";

	/// <summary>
	/// PositionTarget expects a CSS selector, hence the leading '#' on the plain id.
	/// </summary>
	private string _dropDownIdWithMark => "#" + _dropDownId;

	/// <summary>
	/// Unique per instance as well, because ImportData finds the hidden input by this id.
	/// </summary>
	private string _importInputId { get; } = $"import-input-{Guid.NewGuid()}";

	/// <summary>
	/// Selector for an element outside this component that limits where the dropdown may be placed.
	/// </summary>
	private string _navigation { get; } = "#Navigation-DropDown-Customization";

	/// <summary>
	/// FileType.Zip gives the zip extension plus two zip MIME types, and every other FileType value
	/// falls back to CSV.
	/// </summary>
	private string AcceptedFileTypes
		=> ImportFileType == FileType.Zip
			? ".zip,application/zip,application/x-zip-compressed"
			: ".csv,text/csv";

	private string ImportButtonIconCssClass
		=> ImportFileType == FileType.Zip
			? "fa-solid fa-file-zipper"
			: "fa-solid fa-file-csv";

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		// Defines the global function ImportData invokes; the optional chaining makes it do
		// nothing if no element has the id.
		builder.AddMarkupContent(0, "<script>\r\n\twindow.tdOpenInputFileById = (id) => document.getElementById(id)?.click();\r\n</script>\r\n\r\n");

		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "id", _dropDownId);
		builder.OpenComponent<DxButton>(3);
		builder.AddComponentParameter(4, "Visible", VisibleImportButton);
		builder.AddComponentParameter(5, "data-testid", "show-import-button");
		builder.AddComponentParameter(6, "Text", Resource.Import);
		builder.AddComponentParameter(7, "aria-describedby", "dropDown-customization");
		// Toggling lets one button both open and close the dropdown, while
		// PreventCloseOnPositionTargetClick stops the dropdown from closing itself on this same
		// click.
		builder.AddComponentParameter(8, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
		{
			_dropDownClick = !_dropDownClick;
		}));
		builder.AddComponentParameter(9, "IconCssClass", "fa-solid fa-file-arrow-up");
		builder.AddComponentParameter(10, "RenderStyle", ButtonRenderStyle.Secondary);
		builder.AddComponentParameter(11, "SizeMode", SizeMode.Large);
		builder.AddComponentParameter(12, "RenderStyleMode", ButtonRenderStyleMode.Outline);
		builder.CloseComponent();
		builder.CloseElement();
		builder.AddMarkupContent(13, "\r\n\r\n");

		builder.OpenComponent<DxDropDown>(14);
		builder.AddComponentParameter(15, "data-testid", "import-downdrop");
		builder.AddComponentParameter(16, "Width", "300px");
		builder.AddComponentParameter(17, "PositionMode", DropDownPositionMode.Bottom);
		builder.AddComponentParameter(18, "PositionTarget", _dropDownIdWithMark);
		builder.AddComponentParameter(19, "RestrictionTarget", _navigation);
		builder.AddComponentParameter(20, "CloseMode", DropDownCloseMode.Close);
		builder.AddComponentParameter(21, "PreventCloseOnPositionTargetClick", true);
		builder.AddComponentParameter(22, "IsOpen", _dropDownClick);
		// Keeps the field in step when the dropdown closes on its own, so the next button click
		// opens it rather than toggling it to closed.
		builder.AddComponentParameter(23, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value =>
		{
			_dropDownClick = value;
		}));
		builder.AddAttribute(24, "ChildContent", (RenderFragment)(groupBuilder =>
		{
			groupBuilder.OpenComponent<DxFormLayoutGroup>(25);
			groupBuilder.AddComponentParameter(26, "Decoration", FormLayoutGroupDecoration.None);
			groupBuilder.AddAttribute(27, "ChildContent", (RenderFragment)(itemBuilder =>
			{
				itemBuilder.OpenComponent<DxFormLayoutItem>(28);
				itemBuilder.AddComponentParameter(29, "ColSpanMd", 12);
				itemBuilder.AddAttribute(30, "ChildContent", (RenderFragment<object>)(_ => contentBuilder =>
				{
					contentBuilder.OpenComponent<DxButton>(31);
					contentBuilder.AddComponentParameter(32, "data-testid", "import-button");
					contentBuilder.AddComponentParameter(33, "IconCssClass", ImportButtonIconCssClass);
					contentBuilder.AddComponentParameter(34, "Text", Resource.SelectImportFile);
					// The visible button forwards its click to the hidden file input through JS,
					// which opens the browser's file picker.
					contentBuilder.AddComponentParameter(35, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, ImportData));
					contentBuilder.AddComponentParameter(36, "CssClass", "w-100");
					contentBuilder.AddComponentParameter(37, "SizeMode", SizeMode.Large);
					contentBuilder.CloseComponent();
					contentBuilder.AddMarkupContent(38, "\r\n\r\n\t\t\t");

					// Hidden input that allows several files at once, filtered by
					// AcceptedFileTypes.
					contentBuilder.OpenComponent<InputFile>(39);
					contentBuilder.AddComponentParameter(40, "id", _importInputId);
					contentBuilder.AddComponentParameter(41, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnImportFileSelected));
					contentBuilder.AddComponentParameter(42, "accept", AcceptedFileTypes);
					contentBuilder.AddComponentParameter(43, "multiple", "true");
					contentBuilder.AddComponentParameter(44, "style", "display:none");
					contentBuilder.CloseComponent();
				}));
				itemBuilder.CloseComponent();
			}));
			groupBuilder.CloseComponent();
		}));
		builder.CloseComponent();
	}

	/// <summary>
	/// Depends on the script rendered at the start of BuildRenderTree having defined
	/// tdOpenInputFileById.
	/// </summary>
	private async Task ImportData()
	{
		await JSRuntime.InvokeVoidAsync("tdOpenInputFileById", _importInputId);
	}

	private async Task OnImportFileSelected(InputFileChangeEventArgs e)
	{
		// The parent's handler is awaited first, so the dropdown stays open until it finishes; if
		// it throws, the flag is never cleared.
		await ImportFileSelected.InvokeAsync(e);
		_dropDownClick = false;
	}
}
