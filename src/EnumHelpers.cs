using System;

/// <summary>
/// Reading enum values from the names the server sends.
/// </summary>
public static class EnumHelpers
{
    /// <summary>
    /// The enum value of the given name, or the enum's default value when the name is empty or
    /// names no value.
    /// </summary>
    public static TEnum ParseEnumOrDefault<TEnum>(string value, bool ignoreCase) where TEnum : struct
    {
        if (string.IsNullOrEmpty(value))
            return default(TEnum);
        try
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value, ignoreCase);
        }
        catch (ArgumentException)
        {
            return default(TEnum);
        }
    }
}
