/*
 * Keeps a list of filter models for a DevExpress grid and keeps that list and the grid's filter
 * criteria in step, in both directions. Picking a data column from the add drop-down creates a
 * model. Its DataType comes from reflection on ItemType, following at most one dotted level, and
 * its editor kind and choices come from FilterConfigurations. Each model is rendered by a
 * FilterItemComponent that calls back through IFilterPanel. BuildFilterCriteria turns the applied
 * models into one CriteriaOperator and sets it on the grid. InitFilter runs after the first render
 * and parses the grid's existing criteria back into models. The two directions must agree on
 * criterion shapes for the round trip to work.
 */
using DevExpress.Blazor;
using DevExpress.Data.Filtering;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Reflection;
using SOLNOZO.Shared.Blazor.Enums;
using SOLNOZO.Shared.Blazor.Helpers;
using SOLNOZO.Shared.Blazor.Interfaces;
using SOLNOZO.Shared.Blazor.Models;
using SOLNOZO.Shared.Blazor.Resources;

namespace SOLNOZO.Shared.Blazor.Components;

/// <summary>
/// A Blazor component for the filter panel of a grid.
/// Lets the user add a filter per column from a drop-down and shows an editor for each active filter.
/// </summary>
public class FilterPanelComponent : ComponentBase, IFilterPanel
{
    /// <summary>
    /// The random suffix keeps the add button's id unique per instance for the drop-down's
    /// PositionTarget.
    /// </summary>
    private string _dropDownId { get; } = $"dropdown-edit-columns-containters-{Guid.NewGuid()}";
    private string _dropDownIdWithMark => $"#{_dropDownId}";
    /// <summary>
    /// A selector passed as the drop-down's RestrictionTarget, which limits where the column list
    /// can be placed.
    /// </summary>
    private string _navigation { get; } = "#Navigation-DropDown-Customization";

    /// <summary>
    /// Gets or sets the item type.
    /// </summary>
    [Parameter]
    public required Type ItemType { get; set; }

    /// <summary>
    /// Gets or sets the reference to the DevExpress grid component.
    /// </summary>
    [Parameter]
    public IGrid? Grid { get; set; }

    /// <summary>
    /// Gets or sets whether the filter panel is visible.
    /// </summary>
    [Parameter]
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Gets or sets the filter configurations.
    /// </summary>
    [Parameter]
    public Dictionary<string, (FilterType filterType, List<FilterDataSourceModel> filterDataSource)> FilterConfigurations { get; set; } = default!;

    /// <summary>
    /// Gets or sets the event callback that is invoked when filters are applied.
    /// </summary>
    [Parameter]
    public EventCallback OnFilterApplied { get; set; }

    /// <summary>
    /// Holds one model per column key; both AddFilter and IniFilter check the key before adding.
    /// The chips render in list order.
    /// </summary>
    private List<FilterItemModel> _allFilters = [];

    /// <summary>
    /// Whether the column list drop-down is open.
    /// </summary>
    private bool _dropDownFilterColumnsClick = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered until the grid reference is available and the panel is visible.
        if (Grid is null || !Visible)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", _dropDownId);
        builder.AddAttribute(2, "class", "d-inline-flex");
        builder.OpenComponent<DxButton>(3);
        builder.AddComponentParameter(4, "SizeMode", SizeMode.Large);
        builder.AddComponentParameter(5, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            // The click only opens the list. Closing comes from the drop-down's IsOpenChanged or
            // from AddFilter.
            _dropDownFilterColumnsClick = true;
        }));
        builder.AddComponentParameter(6, "RenderStyle", ButtonRenderStyle.Link);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(buttonContent =>
        {
            buttonContent.AddMarkupContent(8, "<i class=\"fa-solid fa-plus me-1\"></i>");
            buttonContent.OpenElement(9, "span");
            buttonContent.AddAttribute(10, "class", "dxbl-btn-caption");
            buttonContent.AddContent(11, Resource.AddFilter);
            buttonContent.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<DxDropDown>(12);
        builder.AddComponentParameter(13, "Width", "min(500px,95vw)");
        builder.AddComponentParameter(14, "PositionMode", DropDownPositionMode.Bottom);
        builder.AddComponentParameter(15, "PositionTarget", _dropDownIdWithMark);
        builder.AddComponentParameter(16, "RestrictionTarget", _navigation);
        builder.AddComponentParameter(17, "CloseMode", DropDownCloseMode.Close);
        builder.AddComponentParameter(18, "PreventCloseOnPositionTargetClick", true);
        builder.AddComponentParameter(19, "data-testid", "filter-columns-dropdown");
        builder.AddComponentParameter(20, "IsOpen", _dropDownFilterColumnsClick);
        builder.AddComponentParameter(21, "IsOpenChanged", EventCallback.Factory.Create<bool>(this, (bool value) =>
        {
            _dropDownFilterColumnsClick = value;
        }));
        builder.AddAttribute(22, "ChildContent", (RenderFragment)(dropDownContent =>
        {
            dropDownContent.OpenElement(23, "div");
            dropDownContent.AddAttribute(24, "class", "filter-params-title");
            dropDownContent.AddContent(25, Resource.SelectFilter);
            dropDownContent.CloseElement();

            dropDownContent.OpenElement(27, "div");
            dropDownContent.AddAttribute(28, "style", "width:100%; box-sizing:border-box; max-height: min(600px, calc(100vh - 160px)); overflow-y: auto; display: flex; flex-direction: column; gap: 6px; padding: 6px; align-items: flex-start; min-width: 0;");

            // Grid is known to be non-null here because rendering returned early otherwise. Only
            // data columns can be filtered, so other column kinds get no entry.
            foreach (var gridColumn in Grid!.GetColumns())
            {
                if (gridColumn is IGridDataColumn dataColumn)
                {
                    dropDownContent.OpenComponent<DxButton>(29);
                    dropDownContent.AddComponentParameter(30, "Text", gridColumn.Caption);
                    dropDownContent.AddComponentParameter(31, "SizeMode", SizeMode.Large);
                    dropDownContent.AddComponentParameter(32, "CssClass", "ps-0 w-100 text-start d-flex justify-content-start");
                    dropDownContent.AddComponentParameter(33, "RenderStyle", ButtonRenderStyle.Link);
                    dropDownContent.AddComponentParameter(34, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        AddFilter(dataColumn);
                    }));
                    dropDownContent.CloseComponent();
                }
            }

            dropDownContent.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "id", "dropdown-filter-params-containters");
        builder.AddAttribute(37, "class", "d-inline-flex");

        // Each chip receives this panel, so its Apply and Remove reach BuildFilterCriteria and
        // RemoveFilter.
        foreach (var filter in _allFilters)
        {
            builder.OpenComponent<FilterItemComponent>(38);
            builder.AddComponentParameter(39, "Model", filter);
            builder.AddComponentParameter(40, "FilterPanel", this);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);

        if (firstRender)
        {
            // Filters are read from the grid after the first render, because the Grid reference is
            // only set once rendering has happened. A second render is requested only
            // when filters were found.
            if (InitFilter())
                StateHasChanged();
        }
    }

    #region IFilterPanel

    /// <summary>
    /// add filter model
    /// </summary>
    /// <param name="column">Grid column</param>
    private void AddFilter(IGridDataColumn column)
    {
        // Closes the column list first. The new or existing chip then opens its own editor through
        // OpenOnLoad.
        _dropDownFilterColumnsClick = false;

        // A column that already has a filter doesn't get a second one; its chip's editor is
        // reopened instead.
        var filter = _allFilters.FirstOrDefault(p => p.ColumnKey == column.FieldName);

        if (filter is null)
        {
            filter = new FilterItemModel
            {
                Caption = column.Caption,
                ColumnKey = column.FieldName,
                OpenOnLoad = true
            };

            // A field name such as "Customer.Name" is resolved one level deep: Customer on
            // ItemType, then Name on Customer's type. Any parts after the second are not used.
            var parts = filter.ColumnKey.Split('.');

            var property = GridHelper.GetPropertiesInfo(ItemType)?.FirstOrDefault(p => p.Name == parts[0]);

            if (parts.Length > 1 && property is not null)
            {
                property = GridHelper.GetPropertiesInfo(property.PropertyType)?.FirstOrDefault(p => p.Name == parts[1]);
            }

            // A field name that doesn't resolve to a property adds no filter.
            if (property is not null)
            {
                // Nullable types are unwrapped, so an int? column gets the same type as int.
                filter.DataType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                if (FilterConfigurations != null && FilterConfigurations.ContainsKey(filter.ColumnKey))
                {
                    var config = FilterConfigurations[filter.ColumnKey];
                    filter.FilterType = config.filterType;
                    filter.FilterDataSource = config.filterDataSource;
                }

                // The filter is added unapplied, with IsValid false, and reaches the grid only
                // after its first Apply.
                _allFilters.Add(filter);
            }
        }
        else
        {
            // Model is a class-typed parameter, so re-rendering pushes parameters to the chip
            // again and its OnParametersSet sees the flag.
            filter.OpenOnLoad = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// remove filter model
    /// </summary>
    public async Task RemoveFilter(FilterItemModel filter)
    {
        // The criteria are rebuilt from the remaining applied filters, so the removed filter's
        // condition leaves the grid at once.
        _allFilters.Remove(filter);

        BuildFilterCriteria();
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the editor kind and choices of existing filters, for example once the host has
    /// loaded new choice lists. Filters without an entry keep what they had. FilterConfigurations
    /// is not changed, so filters added later still use the parameter.
    /// </summary>
    public void UpdateFilterDataSources(Dictionary<string, (FilterType filterType, List<FilterDataSourceModel> filterDataSource)> newConfigs)
    {
        if (newConfigs == null || _allFilters == null || !_allFilters.Any())
            return;

        foreach (var filter in _allFilters)
        {
            if (filter != null && !string.IsNullOrEmpty(filter.ColumnKey) && newConfigs.ContainsKey(filter.ColumnKey))
            {
                var config = newConfigs[filter.ColumnKey];
                filter.FilterType = config.filterType;
                filter.FilterDataSource = config.filterDataSource;
            }
        }

        StateHasChanged();
    }

    /// <summary>
    /// automatically create filter
    /// </summary>

    public void BuildFilterCriteria()
    {
        var complexFilterList = new List<CriteriaOperator>();

        // Only applied filters contribute, and each one adds at most one criterion.
        foreach (var filter in _allFilters.Where(p => p.IsValid))
        {
            // A null value, whatever the filter type, filters for rows where the field is null.
            if (filter.Value == null)
            {
                complexFilterList.Add(new UnaryOperator(UnaryOperatorType.IsNull, filter.ColumnKey));
                continue;
            }

            if (filter.FilterType == FilterType.ComboBox)
            {
                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Equal));
            }
            else if (filter.FilterType == FilterType.CheckBoxList)
            {
                // An empty checkbox selection adds no criterion, so that filter doesn't restrict
                // the rows.
                if (filter.Value is IEnumerable<object> items && items.Any())
                {
                    complexFilterList.Add(new InOperator(filter.ColumnKey, items));
                }
            }
            else
            {
                // Filters with FilterType None build their criterion from the column's data type.
                var type = GridHelper.GetDataType(filter.DataType);

                switch (type)
                {
                    case DataTypes.Text:
                        // Text filters match substrings through Contains, the function shape that
                        // IniFilter reads back.
                        complexFilterList.Add(new FunctionOperator(FunctionOperatorType.Contains, new OperandProperty(filter.ColumnKey), filter.Value.ToString()!));
                        break;
                    case DataTypes.Numeric:
                        switch (filter.OperatorType)
                        {
                            case OperatorTypes.Less:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Less));
                                break;
                            case OperatorTypes.LessOrEqual:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.LessOrEqual));
                                break;
                            case OperatorTypes.Greater:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Greater));
                                break;
                            case OperatorTypes.GreaterOrEqual:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.GreaterOrEqual));
                                break;
                            // Equal, and any operator not listed above, compares for equality.
                            default:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Equal));
                                break;
                        }
                        break;
                    case DataTypes.DateTime:
                        // A range covers whole days: rows at or after the start and before the day
                        // after the end. Example: with start S and end E, every time on day E
                        // still matches.
                        if (filter.OperatorType == OperatorTypes.Range && filter.Value is DateTime[] range && range.Length == 2)
                        {
                            var filterOperands = new GroupOperator(GroupOperatorType.And,
                                new BinaryOperator(filter.ColumnKey, range[0], BinaryOperatorType.GreaterOrEqual),
                                new BinaryOperator(filter.ColumnKey, range[1].AddDays(1), BinaryOperatorType.Less));

                            complexFilterList.Add(filterOperands);
                        }
                        else
                        {
                            if (filter.Value is DateTime date)
                            {
                                switch (filter.OperatorType)
                                {
                                    case OperatorTypes.Less:
                                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, date, BinaryOperatorType.Less));
                                        break;
                                    case OperatorTypes.LessOrEqual:
                                        // LessOrEqual reaches the last microsecond of the chosen
                                        // day, so times later that day still match.
                                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, date.Date.AddDays(1).AddMicroseconds(-1), BinaryOperatorType.LessOrEqual));
                                        break;
                                    case OperatorTypes.Greater:
                                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, date, BinaryOperatorType.Greater));
                                        break;
                                    case OperatorTypes.GreaterOrEqual:
                                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, date, BinaryOperatorType.GreaterOrEqual));
                                        break;
                                    default:
                                        // Equal on a date becomes the one-day window from the date
                                        // up to, but not including, the next day. IniFilter
                                        // recognises this exact pair and turns it back into a
                                        // single date.
                                        var filterOperands = new GroupOperator(GroupOperatorType.And,
                                            new BinaryOperator(filter.ColumnKey, date, BinaryOperatorType.GreaterOrEqual),
                                            new BinaryOperator(filter.ColumnKey, date.AddDays(1), BinaryOperatorType.Less));

                                        complexFilterList.Add(filterOperands);
                                        break;
                                }
                            }
                        }
                        break;
                    case DataTypes.Bool:
                        // Bool values come from the checkbox editor as a boxed bool.
                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, (bool)filter.Value, BinaryOperatorType.Equal));
                        break;
                    case DataTypes.TimeSpan:
                        switch (filter.OperatorType)
                        {
                            case OperatorTypes.Less:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Less));
                                break;
                            case OperatorTypes.LessOrEqual:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.LessOrEqual));
                                break;
                            case OperatorTypes.Greater:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Greater));
                                break;
                            case OperatorTypes.GreaterOrEqual:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.GreaterOrEqual));
                                break;
                            default:
                                complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Equal));
                                break;
                        }
                        break;
                    case DataTypes.Guid:
                        complexFilterList.Add(new BinaryOperator(filter.ColumnKey, filter.Value, BinaryOperatorType.Equal));
                        break;
                    case DataTypes.Enum:
                        // Enum filters use the list from the checkbox editor; a value that isn't a
                        // list adds no criterion.
                        if (filter.Value is System.Collections.IEnumerable enumValues)
                        {
                            complexFilterList.Add(new InOperator(filter.ColumnKey, enumValues));
                        }
                        break;
                }
            }
        }

        // Several criteria are joined with And. A single criterion is set as it is, and with none
        // the filter on the grid is cleared.
        if (complexFilterList.Count > 1)
        {
            var criteria = new GroupOperator(GroupOperatorType.And, complexFilterList);
            Grid?.SetFilterCriteria(criteria);
        }
        else if (complexFilterList.Count == 1)
        {
            Grid?.SetFilterCriteria(complexFilterList[0]);
        }
        else
        {
            Grid?.SetFilterCriteria(null);
        }

        // Raised after the criteria are set on the grid, whether or not they changed.
        if (OnFilterApplied.HasDelegate)
            OnFilterApplied.InvokeAsync();
    }

    /// <summary>
    /// Rebuilds the model list from the grid's current criteria, replacing any existing models, and
    /// reports whether any were found. With no grid, the list is left as it was.
    /// </summary>
    public bool InitFilter()
    {
        if (Grid is not null)
        {
            var filterCriteria = Grid.GetFilterCriteria();

            _allFilters.Clear();
            IniFilter(filterCriteria, GridHelper.GetPropertiesInfo(ItemType), Grid.GetColumns());
        }

        return _allFilters.Count > 0;
    }

    /// <summary>
    /// Recognises the criterion shapes that BuildFilterCriteria produces and turns each one into a
    /// model. Groups that don't match the two-bound shape are walked recursively, so an And over
    /// several filters yields one model per filter. Shapes it doesn't recognise add nothing.
    /// </summary>
    private void IniFilter(CriteriaOperator? criteria, PropertyInfo[] properties, IReadOnlyList<IGridColumn> gridColumns)
    {
        FilterItemModel? fItem = null;

        // Matches a function with a property and a constant, such as Contains from a text filter.
        // Which function it is isn't checked.
        if (criteria is FunctionOperator fo && fo.Operands.Count == 2 && fo.Operands[0] is OperandProperty funcProp && fo.Operands[1] is ConstantValue funcVal)
        {
            fItem = new FilterItemModel
            {
                ColumnKey = funcProp.PropertyName,
                Value = funcVal.Value
            };
        }
        else if (criteria is BinaryOperator bo && bo.LeftOperand is OperandProperty binProp && bo.RightOperand is ConstantValue binVal)
        {
            fItem = new FilterItemModel
            {
                ColumnKey = binProp.PropertyName,
                Value = binVal.Value
            };

            // Equal and any other binary operator leave OperatorType unset on the model.
            switch (bo.OperatorType)
            {
                case BinaryOperatorType.Less:
                    fItem.OperatorType = OperatorTypes.Less;
                    break;
                case BinaryOperatorType.LessOrEqual:
                    fItem.OperatorType = OperatorTypes.LessOrEqual;
                    break;
                case BinaryOperatorType.Greater:
                    fItem.OperatorType = OperatorTypes.Greater;
                    break;
                case BinaryOperatorType.GreaterOrEqual:
                    fItem.OperatorType = OperatorTypes.GreaterOrEqual;
                    break;
            }
        }
        else if (criteria is InOperator io && io.LeftOperand is OperandProperty inProp)
        {
            // The constants are copied into an object array, which ChipText and the checkbox
            // editor read as a list.
            var values = io.Operands.Select(p => p as ConstantValue).Select(p => p!.Value).ToArray();
            fItem = new FilterItemModel
            {
                ColumnKey = inProp.PropertyName,
                Value = values
            };
        }
        else if (criteria is UnaryOperator uo && uo.Operand is OperandProperty unProp)
        {
            // An is-null criterion gives a model with a null value, the same as an Apply with an
            // empty editor.
            fItem = new FilterItemModel
            {
                ColumnKey = unProp.PropertyName
            };
        }
        else if (criteria is GroupOperator go && go.Operands.Count == 2 &&
                 go.Operands[0] is BinaryOperator b1 && go.Operands[1] is BinaryOperator b2 &&
                 b1.LeftOperand is OperandProperty op1 && b2.LeftOperand is OperandProperty op2 &&
                 b1.RightOperand is ConstantValue c1 && b2.RightOperand is ConstantValue c2 &&
                 op1.PropertyName.Equals(op2.PropertyName))
        {
            // Two dates exactly one day apart are the single-date Equal window; bounds D and D + 1
            // day give value D. A Range whose start and end are the same day builds that same
            // pair, so it comes back as a single date.
            if (c1.Value is DateTime d1 && c2.Value is DateTime d2 && d1.AddDays(1) == d2)
            {
                fItem = new FilterItemModel
                {
                    ColumnKey = op1.PropertyName,
                    Value = c1.Value
                };
            }
            else if (c1.Value is DateTime start && c2.Value is DateTime end)
            {
                // Any other date pair is a Range. Its stored end is one day before the upper
                // bound, undoing the day added when the range was built.
                fItem = new FilterItemModel
                {
                    ColumnKey = op1.PropertyName,
                    OperatorType = OperatorTypes.Range,
                    Value = new[] { start, end.AddDays(-1) }
                };
            }
            else
            {
                // Pairs that aren't dates keep only the first bound's value.
                fItem = new FilterItemModel
                {
                    ColumnKey = op1.PropertyName,
                    Value = c1.Value
                };
            }
        }
        else if (criteria is GroupOperator go2)
        {
            // Nested groups, including the And built over several filters, are walked operand by
            // operand.
            foreach (var subCriteria in go2.Operands)
            {
                IniFilter(subCriteria, properties, gridColumns);
            }
        }

        // The first model wins for each column key; a later criterion on the same field is
        // dropped.
        if (fItem != null && !_allFilters.Any(p => p.ColumnKey == fItem.ColumnKey))
        {
            var parts = fItem.ColumnKey.Split('.');
            var property = properties.FirstOrDefault(p => p.Name == parts[0]);

            if (parts.Length > 1 && property is not null)
            {
                property = GridHelper.GetPropertiesInfo(property.PropertyType)?.FirstOrDefault(p => p.Name == parts[1]);
            }

            if (property is not null)
            {
                fItem.DataType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                // A restored filter keeps the editor and choices its column is configured with, as
                // an added one does.
                if (FilterConfigurations != null && FilterConfigurations.ContainsKey(fItem.ColumnKey))
                {
                    var config = FilterConfigurations[fItem.ColumnKey];
                    fItem.FilterType = config.filterType;
                    fItem.FilterDataSource = config.filterDataSource;
                }

                // A restored filter is kept only if a data column with that field name exists. It
                // takes its caption from that column and counts as applied, because its condition
                // is already on the grid.
                if (gridColumns.FirstOrDefault(p => p is IGridDataColumn column && column.FieldName == fItem.ColumnKey) is IGridDataColumn column)
                {
                    fItem.Caption = column.Caption;
                    fItem.IsValid = true;
                    _allFilters.Add(fItem);
                }
            }
        }
    }

    #endregion
}
