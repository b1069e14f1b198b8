using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A value kept in PlayerPrefs under a key as text and cast back to T when read; the default is
/// returned while nothing (or nothing readable) is stored. Times are kept to the tick.
/// </summary>
public class CastedPrefsValue<T>
{
    private readonly string key;
    private readonly T defaultValue;

    public CastedPrefsValue(string key, T defaultValue)
    {
        this.key = key;
        this.defaultValue = defaultValue;
    }

    public T Value
    {
        get
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return defaultValue;
            }
            string text = PlayerPrefs.GetString(key);
            try
            {
                if (typeof(T) == typeof(DateTime))
                {
                    return (T)(object)DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
        set
        {
            string text = value is DateTime
                ? ((DateTime)(object)value).ToString("o", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            PlayerPrefs.SetString(key, text);
            PlayerPrefs.Save();
        }
    }
}
