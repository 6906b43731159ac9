/*
 * Reads EnumDataListAttribute values back from an enum member's field by reflection and turns each
 * into a string. A member without the attribute, or an unknown name, yields no data instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class EnumDescExtension
{
    /// <summary>The index-th data of the member's EnumDataList, or null.</summary>
    public static string GetEnumDataList(this Enum value, int index = 0)
    {
        // A combined flags value's ToString names several members, matches no field and so gets no
        // data.
        var data = GetData(value.GetType(), value.ToString());
        return index < data.Length ? data[index]?.ToString() : null;
    }

    /// <summary>All data of the named member's EnumDataList.</summary>
    public static List<string> GetEnumDataList(this Type enumType, string memberName)
    {
        return GetData(enumType, memberName).Select(data => data?.ToString()).ToList();
    }

    private static object[] GetData(Type enumType, string memberName)
    {
        return enumType.GetField(memberName)?.GetCustomAttribute<EnumDataListAttribute>()?.Data ?? new object[0];
    }
}
