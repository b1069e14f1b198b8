/*
 * Keeps preference values in one static dictionary keyed by string. Get converts a stored value to
 * the requested type or returns the caller's default, and Set stores a value and then hands the
 * whole dictionary to the profile manager. LoadPreferences merges entries in and Clear empties the
 * dictionary, and neither one calls Save.
 */
using System.Collections.Generic;

public static class ElratoPrefs
{
	private static readonly Dictionary<string, object> _preferences = new Dictionary<string, object>();
	private static IProfileManager _profileManager = new RemoteProfileManager();

	public static T Get<T>( string key, T defaultValue )
	{
		object outObj;
		if ( _preferences.TryGetValue( key, out outObj ) )
		{
		    var type = typeof(T);
		    if (type.IsEnum) // Assumes the type underlying the enum is an int.
		        type = typeof(int);

			return (T)System.Convert.ChangeType(outObj, type);
		}

		return defaultValue;
	}

	public static void Set<T>( string key, T value )
	{
		// Save sends every stored entry, not just the key that changed.
		_preferences[key] = value;
		Save();
	}

	public static bool HasKey( string key )
	{
		return _preferences.ContainsKey(key);
	}

	public static void LoadPreferences( Dictionary<string,object> preferences )
	{
		foreach ( KeyValuePair<string,object> pair in preferences )
		{
			_preferences[pair.Key] = pair.Value;
		}
	}

	private static void Save()
	{
		_profileManager.SaveProfilePrefs(_preferences);
	}

	public static void Clear()
	{
		_preferences.Clear();
	}
}
