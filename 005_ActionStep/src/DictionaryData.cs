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
}
