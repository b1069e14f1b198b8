using System;

/// <summary>
/// The purchase flow (bound once by the MainMenu installer, made at install). After a purchase the
/// shop reports as complete, it reloads the profile, so that what the server now says about the
/// subscription is what the game reads, and then hands back to the caller.
/// </summary>
public class JNEcEdf
{
    /// <summary>
    /// A purchase has completed: reload the profile, then call onComplete (also when the reload
    /// fails; the profile then keeps what it had).
    /// </summary>
    public void dcDJZCA(Action onComplete)
    {
        var profiles = SingletonBehaviour<ProfileManager>.Instance;
        if (profiles == null)
        {
            if (onComplete != null)
            {
                onComplete();
            }
            return;
        }

        profiles.ReloadProfile((success, errorCode) =>
        {
            if (!success)
            {
                UnityEngine.Debug.LogWarning("Profile reload after purchase failed (" + errorCode + ")");
            }

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }
}
