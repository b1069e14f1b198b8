using UnityEngine;

/// <summary>
/// The game's attribution tracker: ProfileManager starts it once at start-up. The attribution SDK is a
/// stand-in that records nothing, so this only notes that tracking started.
/// </summary>
public class KochavaTracker
{
    private static KochavaTracker instance;

    public static KochavaTracker Instance
    {
        get { return instance ?? (instance = new KochavaTracker()); }
    }

    public bool Initialized { get; private set; }

    /// <summary>Starts tracking for the app id (null: the app's own) with the user's data (null: none yet).</summary>
    public void Init(string appGuid, string userData)
    {
        if (Initialized)
        {
            return;
        }
        Initialized = true;
        Debug.Log("Attribution tracking started");
    }
}
