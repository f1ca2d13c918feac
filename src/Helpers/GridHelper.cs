using System.Reflection;
using SOLNOZO.Shared.Blazor.Enums;

namespace SOLNOZO.Shared.Blazor.Helpers;

public static class GridHelper
{
    /// <summary>
    /// The type's public instance properties, which the filter panels match column names against.
    /// </summary>
    public static PropertyInfo[] GetPropertiesInfo(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
    }

    /// <summary>
    /// The kind of data a type holds. Enums are checked first, since their type code is that of
    /// their underlying number. Any type not listed counts as text.
    /// </summary>
    public static DataTypes GetDataType(Type type)
    {
        if (type.IsEnum)
            return DataTypes.Enum;

        switch (Type.GetTypeCode(type))
        {
            case TypeCode.SByte:
            case TypeCode.Byte:
            case TypeCode.Int16:
            case TypeCode.UInt16:
            case TypeCode.Int32:
            case TypeCode.UInt32:
            case TypeCode.Int64:
            case TypeCode.UInt64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
                return DataTypes.Numeric;
            case TypeCode.DateTime:
                return DataTypes.DateTime;
            case TypeCode.Boolean:
                return DataTypes.Bool;
        }

        if (type == typeof(DateTimeOffset) || type == typeof(DateOnly))
            return DataTypes.DateTime;
        if (type == typeof(TimeSpan))
            return DataTypes.TimeSpan;
        if (type == typeof(Guid))
            return DataTypes.Guid;

        return DataTypes.Text;
    }
}
