/// <summary>
/// One player preference under a key, kept with the profile's preferences on the server (PrefsCache, FieldPrefs).
/// </summary>
public interface IPreferenceCache<T>
{
	string Key { get; }

	T DefaultValue { get; }

	/// <summary>The stored value, or DefaultValue while the key is unset.</summary>
	T Value { get; set; }

	bool IsSet { get; }
}
