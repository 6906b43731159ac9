using System;

/// <summary>
/// Data attached to an enum member, read back with GetEnumDataList.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class EnumDataListAttribute : Attribute
{
    public object[] Data { get; }

    public EnumDataListAttribute(params object[] data)
    {
        Data = data;
    }
}
