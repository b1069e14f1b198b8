using System;

/// <summary>
/// The purchase handler (bound once by the MainMenu installer and given to the shop). Its static
/// checks say whether the signed-in player may be offered a free trial; they read the player's own
/// subscription and the remote trial switch, so with no server answer they say no. No start,
/// setting or date makes them say yes.
/// </summary>
public class AcMEHGf
{
    /// <summary>
    /// A free trial may be offered: there is a signed-in profile whose subscription allows one
    /// (never started, no active subscription, remote switch on).
    /// </summary>
    public static bool LJEDKOB()
    {
        var profiles = SingletonBehaviour<ProfileManager>.Instance;
        if (profiles == null || profiles.Current == null || profiles.Current.Subscription == null)
        {
            return false;
        }

        return profiles.Current.Subscription.IsFreeTrialAvailable();
    }

    /// <summary>The weekly free trial may be offered: the same check as any free trial.</summary>
    public static bool WOKGOYB()
    {
        return LJEDKOB();
    }

    /// <summary>The free-trial experiments are on (the remote trial switch).</summary>
    public static bool FreeTrialExperiments
    {
        get { return VariableDeclarations.Revenue.FreeTrialEnabled.Value; }
    }

    /// <summary>Opens the purchase screen (the shop) directly, without the free-trial page.</summary>
    public void AIJBcFe(bool fromSongs, Action onClose)
    {
        ShopMenuPage<ShopMenuPage>.Show(fromSongs, onClose);
    }
}
