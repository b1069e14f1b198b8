/*
 * Process-wide preference store in a static dictionary. Each Set saves the whole dictionary to the
 * backend, while DeserializeFrom merges loaded values without saving and ResetState clears only
 * the in-memory copy.
 */
using System;
using System.Collections.Generic;

public static class PlayerPreferences
{
	private static readonly Dictionary<string, object> Prefs = new Dictionary<string, object>();
	private static IProfileManager _backend = new ServerPrefsBackend();

	public static T Get<T>(string key, T defaultValue)
	{
		object value;
		// For an enum T the stored value is converted to int, e.g. a stored long 2 becomes the
		// member with value 2.
		Type type = typeof(T).IsEnum ? typeof(int) : typeof(T);
		return Prefs.TryGetValue(key, out value) ? (T) Convert.ChangeType(value, type) : defaultValue;
	}

	public static void Set<T>(string key, T value)
	{
		Prefs[key] = value;
		_Dirty();
	}

	public static bool IsSet(string key)
	{
		return Prefs.ContainsKey(key);
	}

	public static void DeserializeFrom(Dictionary<string, object> preferences)
	{
		foreach (KeyValuePair<string, object> keyValuePair in preferences)
		{
			Prefs[keyValuePair.Key] = keyValuePair.Value;
		}
	}

	private static void _Dirty()
	{
		PlayerPreferences._backend.SaveProfilePrefs(Prefs);
	}

	public static void ResetState()
	{
		Prefs.Clear();
	}
}
