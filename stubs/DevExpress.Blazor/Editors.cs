// Stand-in for DevExpress Blazor's editors: DevExpress Blazor is served by no registry here, so the
// library runs against these plain inputs of our own. Each converts the entered text to its value
// type (empty text gives the default) and raises its Changed callback.
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

/// <summary>
/// Each editor renders one plain HTML input showing the formatted Value. On the change event, it
/// parses the text through DataAccess.Parse and passes the result to ValueChanged. The number, date
/// and time editors differ only in input type and formatting. The text box passes the text
/// unchanged, and the combo box maps the chosen option's index back to its item's value.
/// </summary>
public abstract class DxValueEditorBase<T> : ComponentBase
{
    private protected DxValueEditorBase() { }

    [Parameter] public T Value { get; set; }
    [Parameter] public EventCallback<T> ValueChanged { get; set; }

    private protected abstract string InputType { get; }

    private protected virtual string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", InputType);
        builder.AddAttribute(2, "value", Value == null ? "" : Format(Value));
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValueChanged.InvokeAsync(DataAccess.Parse<T>(e.Value?.ToString()))));
        builder.CloseElement();
    }
}

public class DxSpinEdit<T> : DxValueEditorBase<T>
{
    private protected override string InputType => "number";
}

public class DxDateEdit<T> : DxValueEditorBase<T>
{
    private protected override string InputType => "date";
    private protected override string Format(object value) => ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}

public class DxTimeEdit<T> : DxValueEditorBase<T>
{
    private protected override string InputType => "time";
    private protected override string Format(object value) => ((TimeSpan)value).ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
}

public class DxTextBox : ComponentBase
{
    [Parameter] public string Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "type", "text");
        builder.AddAttribute(2, "value", Text);
        builder.AddAttribute(3, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TextChanged.InvokeAsync(e.Value?.ToString())));
        builder.CloseElement();
    }
}

public class DxCheckBox<T> : ComponentBase
{
    [Parameter] public T Checked { get; set; }
    [Parameter] public EventCallback<T> CheckedChanged { get; set; }
    [Parameter] public RenderFragment ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "label");
        builder.OpenElement(1, "input");
        builder.AddAttribute(2, "type", "checkbox");
        // Only a value that is exactly true ticks the box, so null renders unticked, whereas
        // DevExpress shows null as the indeterminate state.
        builder.AddAttribute(3, "checked", Checked is true);
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CheckedChanged.InvokeAsync(DataAccess.Parse<T>(e.Value?.ToString()))));
        builder.CloseElement();
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }
}

public class DxComboBox<TData, TValue> : ComponentBase
{
    [Parameter] public IEnumerable<TData> Data { get; set; }
    [Parameter] public string TextFieldName { get; set; }
    [Parameter] public string ValueFieldName { get; set; }
    [Parameter] public TValue Value { get; set; }
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }

    private object ValueOf(TData item) => ValueFieldName == null ? item : DataAccess.GetValue(item, ValueFieldName);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var items = Data?.ToList() ?? [];
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Options carry their index; the empty option gives the default value.
            var index = int.TryParse(e.Value?.ToString(), out var i) ? i : -1;
            return ValueChanged.InvokeAsync(index >= 0 && index < items.Count ? (TValue)ValueOf(items[index]) : default);
        }));
        builder.OpenElement(2, "option");
        builder.AddAttribute(3, "value", "");
        builder.CloseElement();
        for (var i = 0; i < items.Count; i++)
        {
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value", i.ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(6, "selected", Equals(ValueOf(items[i]), Value));
            builder.AddContent(7, TextFieldName == null ? items[i]?.ToString() : DataAccess.GetValue(items[i], TextFieldName)?.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
