/// <summary>
/// Stores the first constructed subclass object in the static Instance; constructing another throws
/// until Dispose clears it.
/// </summary>
public abstract class LegacySingleton<T> : System.IDisposable where T : LegacySingleton<T> {
	protected LegacySingleton() {
		if (Instance != null) 
			throw new System.InvalidOperationException("LegacySingleton already initialized");
		
		Instance = this as T;
	}

	public static T Instance { get; private set; }
    public virtual void Dispose() {
		Instance = null;
	}
}
