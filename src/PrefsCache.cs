public class PrefsCache<T> : IPreferenceCache<T> {
	public PrefsCache( string key, T defaultValue = default(T) ) 
	{
		Key = key;
		DefaultValue = defaultValue;
	}

	public T DefaultValue { get; private set; }
	public string Key { get; private set; }
	
	public T Value { 
		// Nothing is held here. Every get and set goes to ElratoPrefs, and each set posts to the
		// server.
		get { return ElratoPrefs.Get<T>( Key, DefaultValue ); } 
		set { ElratoPrefs.Set<T>( Key, value ); } 
	}

	public bool IsSet {
		get { return ElratoPrefs.HasKey(Key); }
	}
}
