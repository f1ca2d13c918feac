/*
 * Renders one filter as a button chip with a drop-down editor underneath, both driven by a
 * FilterItemModel shared with the owning panel. Editors write into the model as the user edits,
 * but the grid's filter changes only when Apply marks the model valid and asks the panel to
 * rebuild all criteria. Remove asks the panel to drop the model. The editor depends first on the
 * model's FilterType, then on the data type GridHelper derives from DataType. The operator choice
 * appears only for numeric, time span and date types. OpenOnLoad is a one-shot flag the panel sets
 * so the editor opens on the next parameter update.
 */
using System.Collections;
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SOLNOZO.Shared.Blazor.Enums;
using SOLNOZO.Shared.Blazor.Helpers;
using SOLNOZO.Shared.Blazor.Interfaces;
using SOLNOZO.Shared.Blazor.Models;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// One active filter of a filter panel: a chip that reads "Caption: operator value" and opens the
/// filter's editor in a drop-down. The editor changes the model; only Apply hands it to the panel.
/// </summary>
public class FilterItemComponent : ComponentBase
{
    /// <summary>
    /// The random suffix keeps the drop-down's position target unique when several filters are on one page.
    /// </summary>
    private string _chipId { get; } = $"filter-item-{Guid.NewGuid()}";

    /// <summary>
    /// The drop-down's open state. It is written by the chip button, by OnParametersSet, by Apply
    /// and by the drop-down itself.
    /// </summary>
    private bool _isOpen;

    [Parameter]
    public FilterItemModel Model { get; set; }

    [Parameter]
    public IFilterPanel FilterPanel { get; set; }

    /// <summary>
    /// The operators that fit the filter's data type; none for the editors without a choice.
    /// </summary>
    private IEnumerable<OperatorTypes> Operators => Model.FilterType != FilterType.None ? [] : GridHelper.GetDataType(Model.DataType) switch
    {
        DataTypes.Numeric or DataTypes.TimeSpan => Enum.GetValues<OperatorTypes>().Where(p => p != OperatorTypes.Range),
        DataTypes.DateTime => Enum.GetValues<OperatorTypes>(),
        _ => []
    };

    /// <summary>
    /// Example: a numeric filter captioned Price, with operator Greater and value 10, reads "Price:
    /// " followed by the localized Greater text and " 10".
    /// </summary>
    private string ChipText
    {
        get
        {
            // The order of cases matters. A string and a DateTime[] are both IEnumerable, so their
            // cases must come before the general IEnumerable case; otherwise a string would be
            // split into characters and a range would be joined with commas.
            var value = Model.Value switch
            {
                null => "",
                DateTime[] range => string.Join(" - ", range.Select(p => p.ToShortDateString())),
                DateTime date => date.ToShortDateString(),
                string text => text,
                IEnumerable values => string.Join(", ", values.Cast<object>().Select(Describe)),
                _ => Describe(Model.Value)
            };
            // The operator text appears only for data types that offer a choice of operators.
            // ComboBox, CheckBoxList, text and other filters show just the value.
            var operatorText = Operators.Any() ? Model.OperatorType.GetLocalizedDisplayName() + " " : "";
            return $"{Model.Caption}: {operatorText}{value}";
        }
    }

    /// <summary>
    /// A value is shown by its enum display name or its choice's text, else as it is.
    /// </summary>
    private string Describe(object value)
    {
        // Falls back to the member's name when the enum member has no localized display name.
        if (value is Enum enumValue)
            return enumValue.GetLocalizedDisplayName() ?? enumValue.ToString();

        // A value with no matching choice, or a filter with no data source, is shown with
        // ToString.
        return Model.FilterDataSource?.FirstOrDefault(p => Equals(p.Value, value))?.Text ?? value?.ToString();
    }

    protected override void OnParametersSet()
    {
        // A new filter, or its column picked again, opens the editor once.
        if (Model.OpenOnLoad)
        {
            _isOpen = true;
            // The flag is cleared at once, so later parameter updates, such as the one after
            // Apply, don't reopen the editor.
            Model.OpenOnLoad = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _chipId);
        builder.AddAttribute(2, "class", "d-inline-flex");
        builder.OpenComponent<DxButton>(3);
        builder.AddComponentParameter(4, "Text", ChipText);
        builder.AddComponentParameter(5, "RenderStyle", ButtonRenderStyle.Secondary);
        builder.AddComponentParameter(6, "RenderStyleMode", ButtonRenderStyleMode.Outline);
        builder.AddComponentParameter(7, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(8, "data-testid", "filter-item-button");
        // PreventCloseOnPositionTargetClick stops the drop-down from treating this click as a
        // click outside, so the toggle alone decides whether it is open.
        builder.AddComponentParameter(9, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => _isOpen = !_isOpen));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxDropDown>(10);
        builder.AddComponentParameter(11, "Width", "min(400px,95vw)");
        builder.AddComponentParameter(12, "PositionMode", DropDownPositionMode.Bottom);
        builder.AddComponentParameter(13, "PositionTarget", $"#{_chipId}");
        builder.AddComponentParameter(14, "CloseMode", DropDownCloseMode.Close);
        builder.AddComponentParameter(15, "PreventCloseOnPositionTargetClick", true);
        builder.AddComponentParameter(16, "data-testid", "filter-item-dropdown");
        builder.AddComponentParameter(17, "IsOpen", _isOpen);
        builder.AddComponentParameter(18, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, value => _isOpen = value));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(20, "div");
            content.AddAttribute(21, "style", "display: flex; flex-direction: column; gap: 6px; padding: 6px;");
            // The editor sits above the Apply and Remove buttons in the same flex column.
            BuildEditor(content);

            content.OpenElement(22, "div");
            content.AddAttribute(23, "style", "display: flex; gap: 5px;");
            content.OpenComponent<DxButton>(24);
            content.AddComponentParameter(25, "Text", Resource.Apply);
            content.AddComponentParameter(26, "RenderStyle", ButtonRenderStyle.Primary);
            content.AddComponentParameter(27, "data-testid", "filter-apply-button");
            content.AddComponentParameter(28, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, Apply));
            content.CloseComponent();
            content.OpenComponent<DxButton>(29);
            content.AddComponentParameter(30, "Text", Resource.Remove);
            content.AddComponentParameter(31, "RenderStyle", ButtonRenderStyle.Secondary);
            content.AddComponentParameter(32, "data-testid", "filter-remove-button");
            // The panel rebuilds the criteria from the remaining filters, so the grid drops this
            // condition immediately.
            content.AddComponentParameter(33, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () => FilterPanel.RemoveFilter(Model)));
            content.CloseComponent();
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The editor follows the filter type first, then the column's data type.
    /// </summary>
    private void BuildEditor(RenderTreeBuilder builder)
    {
        if (Operators.Any())
        {
            // Each item pairs a localized name with its OperatorTypes member, so the combo's
            // object value is the operator itself.
            builder.OpenComponent<DxComboBox<FilterDataSourceModel, object>>(0);
            builder.AddComponentParameter(1, "Data", Operators.Select(p => new FilterDataSourceModel { Text = p.GetLocalizedDisplayName(), Value = p }));
            builder.AddComponentParameter(2, "TextFieldName", nameof(FilterDataSourceModel.Text));
            builder.AddComponentParameter(3, "ValueFieldName", nameof(FilterDataSourceModel.Value));
            builder.AddComponentParameter(4, "Value", Model.OperatorType);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                // A null value, or one that isn't an operator, falls back to Equal.
                var operatorType = value as OperatorTypes? ?? OperatorTypes.Equal;
                // A range holds two dates and any other operator one value, so the value is
                // cleared when the operator crosses between the two.
                if ((operatorType == OperatorTypes.Range) != (Model.OperatorType == OperatorTypes.Range))
                    Model.Value = null;
                Model.OperatorType = operatorType;
            }));
            builder.CloseComponent();
        }

        if (Model.FilterType == FilterType.ComboBox)
        {
            builder.OpenComponent<DxComboBox<FilterDataSourceModel, object>>(6);
            builder.AddComponentParameter(7, "Data", Model.FilterDataSource);
            builder.AddComponentParameter(8, "TextFieldName", nameof(FilterDataSourceModel.Text));
            builder.AddComponentParameter(9, "ValueFieldName", nameof(FilterDataSourceModel.Value));
            builder.AddComponentParameter(10, "Value", Model.Value);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<object>(this, value => Model.Value = value));
            builder.CloseComponent();
            // ComboBox filters skip the data-type editors below; the CheckBoxList branch returns
            // the same way.
            return;
        }

        if (Model.FilterType == FilterType.CheckBoxList)
        {
            BuildCheckBoxList(builder, Model.FilterDataSource);
            return;
        }

        switch (GridHelper.GetDataType(Model.DataType))
        {
            case DataTypes.Numeric:
                builder.OpenComponent<DxSpinEdit<decimal?>>(12);
                // Convert.ToDecimal lets an int or double value, for example one read back from
                // grid criteria, show in the decimal spin editor. Edits then store a decimal?.
                builder.AddComponentParameter(13, "Value", Model.Value == null ? null : (decimal?)Convert.ToDecimal(Model.Value));
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, value => Model.Value = value));
                builder.CloseComponent();
                break;
            // This guarded case must come before the plain DateTime case; otherwise a Range filter
            // would get a single date editor.
            case DataTypes.DateTime when Model.OperatorType == OperatorTypes.Range:
                for (var i = 0; i < 2; i++)
                {
                    // The for-loop variable is shared by every closure, so it is copied first.
                    // Each callback then writes its own slot: 0 for the start, 1 for the end.
                    var index = i;
                    builder.OpenComponent<DxDateEdit<DateTime?>>(15);
                    // default(DateTime) marks an unset slot, which shows as an empty editor.
                    builder.AddComponentParameter(16, "Value", Model.Value is DateTime[] range && range[index] != default ? range[index] : null);
                    builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value =>
                    {
                        // Starts a new two-slot array when the value isn't a range yet, for
                        // example just after switching to Range. Picking only the start leaves the
                        // end slot at default.
                        var range = Model.Value as DateTime[] ?? new DateTime[2];
                        range[index] = value ?? default;
                        Model.Value = range;
                    }));
                    builder.CloseComponent();
                }
                break;
            case DataTypes.DateTime:
                builder.OpenComponent<DxDateEdit<DateTime?>>(18);
                builder.AddComponentParameter(19, "Value", Model.Value as DateTime?);
                builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => Model.Value = value));
                builder.CloseComponent();
                break;
            case DataTypes.TimeSpan:
                builder.OpenComponent<DxTimeEdit<TimeSpan?>>(21);
                builder.AddComponentParameter(22, "Value", Model.Value as TimeSpan?);
                builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<TimeSpan?>(this, value => Model.Value = value));
                builder.CloseComponent();
                break;
            case DataTypes.Bool:
                builder.OpenComponent<DxCheckBox<bool>>(24);
                // Anything other than a boxed true, null included, shows unchecked.
                builder.AddComponentParameter(25, "Checked", Model.Value is true);
                builder.AddComponentParameter(26, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value => Model.Value = value));
                builder.CloseComponent();
                break;
            case DataTypes.Guid:
                builder.OpenComponent<DxTextBox>(27);
                builder.AddComponentParameter(28, "Text", Model.Value?.ToString());
                // Text that doesn't parse as a Guid clears the value, which BuildFilterCriteria
                // turns into an is-null filter.
                builder.AddComponentParameter(29, "TextChanged", EventCallback.Factory.Create<string>(this, text => Model.Value = Guid.TryParse(text, out var guid) ? guid : null));
                builder.CloseComponent();
                break;
            case DataTypes.Enum:
                // Every member of the enum type is offered as a choice, and the ticked members
                // become the value list.
                BuildCheckBoxList(builder, Enum.GetValues(Model.DataType).Cast<Enum>()
                    .Select(p => new FilterDataSourceModel { Text = p.GetLocalizedDisplayName() ?? p.ToString(), Value = p }).ToList());
                break;
            default:
                builder.OpenComponent<DxTextBox>(30);
                builder.AddComponentParameter(31, "Text", Model.Value?.ToString());
                // Empty text stores null rather than "", so an emptied box gives the is-null
                // filter.
                builder.AddComponentParameter(32, "TextChanged", EventCallback.Factory.Create<string>(this, text => Model.Value = string.IsNullOrEmpty(text) ? null : text));
                builder.CloseComponent();
                break;
        }
    }

    /// <summary>
    /// A checkbox per choice; the value is the list of the chosen choices' values.
    /// </summary>
    private void BuildCheckBoxList(RenderTreeBuilder builder, List<FilterDataSourceModel> choices)
    {
        // A snapshot of the current selection, taken at render time, from which each checkbox
        // builds its next list.
        var chosen = (Model.Value as IEnumerable)?.Cast<object>().ToList() ?? [];

        foreach (var choice in choices ?? [])
        {
            builder.OpenComponent<DxCheckBox<bool>>(33);
            builder.AddComponentParameter(34, "Checked", chosen.Contains(choice.Value));
            builder.AddComponentParameter(35, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                // Removing and then re-adding the choice keeps it in the list at most once.
                // Example: with [A, B] chosen, unticking B gives [A], and ticking C gives [A, B,
                // C].
                var values = chosen.Where(p => !Equals(p, choice.Value)).ToList();
                if (value)
                    values.Add(choice.Value);
                Model.Value = values;
            }));
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, choice.Text)));
            builder.CloseComponent();
        }
    }

    private void Apply()
    {
        // An empty editor applies a null value, which the panel turns into "is null".
        Model.IsValid = true;
        FilterPanel.BuildFilterCriteria();
        _isOpen = false;
    }
}
