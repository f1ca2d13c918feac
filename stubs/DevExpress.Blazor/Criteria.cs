// Stand-in for DevExpress's filter criteria (DevExpress.Data.Filtering): served by no registry
// here, so the library builds and filters against this replacement of our own. Each node evaluates
// itself against a data item, and a tree round-trips through System.Text.Json.
using System.Collections;
using System.Text.Json;
using System.Text.Json.Serialization;
using DevExpress.Blazor;

namespace DevExpress.Data.Filtering;

/// <summary>
/// The real BinaryOperatorType also has NotEqual, Like and arithmetic and bitwise members. This
/// stub keeps only the five comparisons.
/// </summary>
public enum BinaryOperatorType { Equal, Less, LessOrEqual, Greater, GreaterOrEqual }

/// <summary>
/// Only And exists here. The real enum also has Or.
/// </summary>
public enum GroupOperatorType { And }

/// <summary>
/// Only IsNull exists here. The real enum also has Not, Minus, Plus and BitwiseNot.
/// </summary>
public enum UnaryOperatorType { IsNull }

/// <summary>
/// Only Contains exists here, out of the many functions the real enum lists.
/// </summary>
public enum FunctionOperatorType { Contains }

[JsonPolymorphic]
[JsonDerivedType(typeof(OperandProperty), "property")]
[JsonDerivedType(typeof(OperandValue), "value")]
[JsonDerivedType(typeof(ConstantValue), "constant")]
[JsonDerivedType(typeof(BinaryOperator), "binary")]
[JsonDerivedType(typeof(GroupOperator), "group")]
[JsonDerivedType(typeof(InOperator), "in")]
[JsonDerivedType(typeof(UnaryOperator), "unary")]
[JsonDerivedType(typeof(FunctionOperator), "function")]
[JsonDerivedType(typeof(BetweenOperator), "between")]
public abstract class CriteriaOperator
{
    /// <summary>The operand's value for the item, or whether the item fits a condition.</summary>
    internal abstract object Evaluate(object item);

    internal bool Fit(object item) => Evaluate(item) is true;
}

public class OperandProperty : CriteriaOperator
{
    public OperandProperty() { }
    public OperandProperty(string propertyName) => PropertyName = propertyName;

    public string PropertyName { get; set; }

    internal override object Evaluate(object item) => DataAccess.GetValue(item, PropertyName);
}

public class OperandValue : CriteriaOperator
{
    public OperandValue() { }
    public OperandValue(object value) => Value = value;

    [JsonConverter(typeof(ConstantJsonConverter))]
    public object Value { get; set; }

    internal override object Evaluate(object item) => Value;
}

public class ConstantValue : OperandValue
{
    public ConstantValue() { }
    public ConstantValue(object value) : base(value) { }
}

public class BinaryOperator : CriteriaOperator
{
    public BinaryOperator() { }
    public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
    {
        LeftOperand = new OperandProperty(propertyName);
        RightOperand = new ConstantValue(value);
        OperatorType = type;
    }

    public CriteriaOperator LeftOperand { get; set; }
    public CriteriaOperator RightOperand { get; set; }
    public BinaryOperatorType OperatorType { get; set; }

    internal override object Evaluate(object item)
    {
        var order = DataAccess.Compare(LeftOperand.Evaluate(item), RightOperand.Evaluate(item));
        return order != null && OperatorType switch
        {
            BinaryOperatorType.Less => order < 0,
            BinaryOperatorType.LessOrEqual => order <= 0,
            BinaryOperatorType.Greater => order > 0,
            BinaryOperatorType.GreaterOrEqual => order >= 0,
            _ => order == 0
        };
    }
}

public class GroupOperator : CriteriaOperator
{
    public GroupOperator() { }
    public GroupOperator(GroupOperatorType type, params IEnumerable<CriteriaOperator> operands)
    {
        OperatorType = type;
        Operands = operands.ToList();
    }

    public GroupOperatorType OperatorType { get; set; }
    /// <summary>
    /// This is a plain List here, whereas the real Operands is a CriteriaOperatorCollection.
    /// </summary>
    public List<CriteriaOperator> Operands { get; set; } = [];

    internal override object Evaluate(object item) => Operands.All(o => o.Fit(item));
}

public class InOperator : CriteriaOperator
{
    public InOperator() { }
    public InOperator(string propertyName, IEnumerable values)
    {
        LeftOperand = new OperandProperty(propertyName);
        Operands = values.Cast<object>().Select(v => (CriteriaOperator)new ConstantValue(v)).ToList();
    }

    public CriteriaOperator LeftOperand { get; set; }
    public List<CriteriaOperator> Operands { get; set; } = [];

    internal override object Evaluate(object item)
    {
        var value = LeftOperand.Evaluate(item);
        return Operands.Any(o => DataAccess.Compare(value, o.Evaluate(item)) == 0);
    }
}

public class UnaryOperator : CriteriaOperator
{
    public UnaryOperator() { }
    public UnaryOperator(UnaryOperatorType type, string propertyName)
    {
        OperatorType = type;
        Operand = new OperandProperty(propertyName);
    }

    public UnaryOperatorType OperatorType { get; set; }
    public CriteriaOperator Operand { get; set; }

    internal override object Evaluate(object item) => Operand.Evaluate(item) == null;
}

public class FunctionOperator : CriteriaOperator
{
    public FunctionOperator() { }
    public FunctionOperator(FunctionOperatorType type, params object[] operands)
    {
        OperatorType = type;
        Operands = operands.Select(o => o as CriteriaOperator ?? new ConstantValue(o)).ToList();
    }

    public FunctionOperatorType OperatorType { get; set; }
    public List<CriteriaOperator> Operands { get; set; } = [];

    internal override object Evaluate(object item)
    {
        var text = Operands[0].Evaluate(item)?.ToString();
        var part = Operands[1].Evaluate(item)?.ToString();
        return text != null && part != null && text.Contains(part, StringComparison.CurrentCultureIgnoreCase);
    }
}

/// <summary>
/// Only the parameterless constructor exists here. The real class also has constructors that take
/// the test and bound operands.
/// </summary>
public class BetweenOperator : CriteriaOperator
{
    public CriteriaOperator TestExpression { get; set; }
    public CriteriaOperator BeginExpression { get; set; }
    public CriteriaOperator EndExpression { get; set; }

    internal override object Evaluate(object item)
    {
        var value = TestExpression.Evaluate(item);
        return DataAccess.Compare(value, BeginExpression.Evaluate(item)) >= 0 && DataAccess.Compare(value, EndExpression.Evaluate(item)) <= 0;
    }
}

/// <summary>
/// JSON keeps no CLR type for a constant, so one read back is a decimal for a number, a DateTime
/// for an ISO date, a bool, or a string.
/// </summary>
internal sealed class ConstantJsonConverter : JsonConverter<object>
{
    public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => reader.TokenType switch
    {
        JsonTokenType.Number => reader.GetDecimal(),
        JsonTokenType.String => reader.TryGetDateTime(out var date) ? date : reader.GetString(),
        JsonTokenType.True or JsonTokenType.False => reader.GetBoolean(),
        _ => throw new JsonException($"A constant cannot be read from {reader.TokenType}.")
    };

    public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        => JsonSerializer.Serialize(writer, value, value.GetType(), options);
}
