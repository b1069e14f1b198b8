/// <summary>
/// Typed handle to one PlayerPreferences key: reads fall back to the default while the key is
/// unset, writes store and save through PlayerPreferences, and it converts implicitly to its value.
/// </summary>
public class FieldPrefs<T> : IPreferenceCache<T>
{
    public FieldPrefs(string key, T defaultValue = default(T))
    {
        Key = key;
        DefaultValue = defaultValue;
    }
    
    public T DefaultValue { get; private set; }

    public string Key { get; private set; }

    public T Value
    {
        get { return PlayerPreferences.Get(Key, DefaultValue); }
        set { PlayerPreferences.Set(Key, value); }
    }

    public bool IsSet => PlayerPreferences.IsSet(Key);

    public static implicit operator T(FieldPrefs<T> prefs)
    {
        return prefs.Value;
    }
}
