using System.Collections.Generic;

/// <summary>
/// Data of the signed-in user kept in memory while the app runs. Reset empties it, when the start
/// object goes.
/// </summary>
public static class UserDataCache
{
    private static readonly Dictionary<string, object> entries = new Dictionary<string, object>();

    public static void Reset()
    {
        lock (entries)
        {
            entries.Clear();
        }
    }
}
