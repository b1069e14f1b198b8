/*
 * When passed as the provider to string.Format, GetFormat returns this object for
 * ICustomFormatter, so Format is called for every placeholder. Format divides a numeric value by
 * 1024 per unit step and appends the unit; any other format or argument goes through
 * DefaultFormat.
 */
using System;

/// <summary>
/// Formats byte counts for display with the "fs" format: "{0:fs0}" gives "512 B", "3 KB",
/// "12 MB" and so on, "{0:fs1}" one decimal ("1.5 MB"). Other formats are left to the value.
/// </summary>
public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
{
    public static readonly FileSizeFormatProvider Instance = new FileSizeFormatProvider();

    private const string FormatPrefix = "fs";
    private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

    public object GetFormat(Type formatType)
    {
        return formatType == typeof(ICustomFormatter) ? this : null;
    }

    public string Format(string format, object arg, IFormatProvider formatProvider)
    {
        if (format == null || !format.StartsWith(FormatPrefix) || !IsNumber(arg))
        {
            return DefaultFormat(format, arg);
        }

        int decimals;
        // A bare "fs", or a suffix that is not an integer such as "fsx", gives 0 decimals.
        if (!int.TryParse(format.Substring(FormatPrefix.Length), out decimals))
        {
            decimals = 0;
        }

        double size = Convert.ToDouble(arg);
        int unit = 0;
        // For example, 1,572,864 becomes 1536 and then 1.5, shown as "1.5 MB" with fs1. Scaling
        // tests the absolute value, so negative sizes shrink too. It stops at TB, so 2048 TB stays
        // "2048 TB".
        while (Math.Abs(size) >= 1024 && unit < Units.Length - 1)
        {
            size /= 1024;
            unit++;
        }

        // "F" formatting uses the current culture, since no provider is passed.
        return size.ToString("F" + decimals) + " " + Units[unit];
    }

    private static bool IsNumber(object arg)
    {
        // Only these boxed types count; short, byte and other numeric types fall through to
        // DefaultFormat.
        return arg is long || arg is int || arg is ulong || arg is uint || arg is double || arg is float || arg is decimal;
    }

    private static string DefaultFormat(string format, object arg)
    {
        IFormattable formattable = arg as IFormattable;
        if (formattable != null)
        {
            // A null provider here means the current culture.
            return formattable.ToString(format, null);
        }

        return arg != null ? arg.ToString() : string.Empty;
    }
}
