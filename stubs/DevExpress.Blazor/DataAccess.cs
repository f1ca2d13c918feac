// Part of the stand-in for DevExpress Blazor (served by no registry here): how the stand-in's grids,
// editors and criteria read item properties and bring values to one type before comparing them.
using System.Collections;
using System.Globalization;

namespace DevExpress.Blazor;

internal static class DataAccess
{
    /// <summary>A dotted name walks into nested properties; a missing step gives null.</summary>
    public static object GetValue(object item, string path)
    {
        foreach (var name in path.Split('.'))
            item = item?.GetType().GetProperty(name)?.GetValue(item);
        return item;
    }

    /// <summary>Text from an input to T: empty or unreadable text gives default(T).</summary>
    public static T Parse<T>(string text)
    {
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        return string.IsNullOrEmpty(text) ? default : ConvertTo(text, type) is T value ? value : default;
    }

    /// <summary>Converts a value to the type it is compared with, or returns it unchanged when it can't.</summary>
    public static object ConvertTo(object value, Type type)
    {
        if (value == null || type.IsInstanceOfType(value))
            return value;
        try
        {
            if (type.IsEnum)
                return value is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
            if (type == typeof(Guid))
                return Guid.Parse(value.ToString());
            if (type == typeof(TimeSpan))
                return value is DateTime time ? time.TimeOfDay : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return value;
        }
    }

    /// <summary>
    /// Orders two values after converting the second to the first one's type. Numbers compare by
    /// value whatever their types. Null when either side is null (0 when both are) or they can't be
    /// ordered and differ.
    /// </summary>
    public static int? Compare(object left, object right)
    {
        if (left == null || right == null)
            return left == null && right == null ? 0 : null;
        if (IsNumber(left) && IsNumber(right))
            return left is double or float || right is double or float
                ? Convert.ToDouble(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(right, CultureInfo.InvariantCulture))
                : Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
        right = ConvertTo(right, left.GetType());
        if (left.GetType() == right.GetType() && left is IComparable)
            return Comparer.Default.Compare(left, right);
        return Equals(left, right) ? 0 : null;
    }

    private static bool IsNumber(object value) => value is not Enum && Type.GetTypeCode(value.GetType()) is >= TypeCode.SByte and <= TypeCode.Decimal;
}
