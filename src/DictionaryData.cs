using System.Collections.Generic;

/// <summary>
/// A JSON-like dictionary of profile data (the syllabus data a profile holds, the progress sent to
/// /profile/update/progress). PartOfProfile tells a profile's own data from the payloads built from it.
/// </summary>
public class DictionaryData : Dictionary<string, object>
{
    public DictionaryData(bool partOfProfile)
    {
        PartOfProfile = partOfProfile;
    }

    public bool PartOfProfile { get; private set; }

    /// <summary>Sets a plain value (number, text, flag) under the key.</summary>
    public void Set(string key, object value)
    {
        SetProgress(key, value);
    }

    /// <summary>Sets a value of the progress tree (a nested dictionary, list or value) under the key.</summary>
    public void SetProgress(string key, object value)
    {
        this[key] = value;
    }

    /// <summary>The value stored under the key as it is, or null when there is none.</summary>
    public object GetPrimitive(string key)
    {
        object value;
        return TryGetValue(key, out value) ? value : null;
    }

    /// <summary>The nested dictionary under the key (e.g. one task's progress), or null when there is none.</summary>
    public DictionaryData GetChild(string key)
    {
        object value = GetPrimitive(key);
        DictionaryData child = value as DictionaryData;
        if (child != null || !(value is IDictionary<string, object>))
        {
            return child;
        }

        child = new DictionaryData(PartOfProfile);
        foreach (var pair in (IDictionary<string, object>)value)
        {
            child[pair.Key] = pair.Value;
        }
        return child;
    }

    /// <summary>The value under the key as a flag; the default when it is missing or no flag.</summary>
    public bool GetBool(string key, bool defaultValue)
    {
        return ConversionHelper.Get(this, key, true, defaultValue);
    }

    /// <summary>The value under the key as a number (numbers are also sent as invariant text, e.g. "0.5").</summary>
    public float GetFloat(string key, float defaultValue)
    {
        return ConversionHelper.Get(this, key, true, defaultValue);
    }

    public int GetInt(string key, int defaultValue)
    {
        return ConversionHelper.Get(this, key, true, defaultValue);
    }

    /// <summary>The value under the key as a whole number (e.g. a saved lesson index).</summary>
    public long GetLong(string key, long defaultValue)
    {
        return ConversionHelper.Get(this, key, true, defaultValue);
    }

    /// <summary>The value under the key as text (e.g. a saved date); the default when it is missing.</summary>
    public string GetString(string key, string defaultValue)
    {
        return ConversionHelper.Get(this, key, true, defaultValue);
    }
}
