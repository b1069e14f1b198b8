/*
 * Confirmation page shown after a premium purchase, which can run a callback when it closes. Close
 * checks the profile email: if it is missing, the add-email page opens and reloads the profile
 * afterward; otherwise the profile reloads and then the callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PremiumPurchasedMenu : AnimatedMenuPage<PremiumPurchasedMenu>
{
    public Text Title;
    public Text Message;

    private Action callback;

    public static void Show(Action callback = null)
    {
        CreateInstance();
        Instance.Open(callback);
    }

    public static void Hide()
    {
        if (Instance == null) return;
        Instance.Close();
    }

    protected void Open(Action callback)
    {
        base.Open();
        this.callback = callback;

        if (TestingFeatures.BlockAfterOnboarding.IsEnabled) {
            Title.text = "Welcome to Privaren";
            Message.text = "Great to have you rocking with us. Let’s get playing!";
        }
    }

    protected override void Close ()
    {
        base.Close ();

        var email = SingletonBehaviour<ProfileManager>.Instance.Current.Email;

        // An email without "@" counts as missing, and in that branch the stored callback is not
        // called.
        if (string.IsNullOrEmpty (email) || !email.Contains("@")) {
            AuthAddEmailMenuPage.Show (new Action ( SingletonBehaviour<ProfileManager>.Instance.ReloadProfile ) );
        } else {
            SingletonBehaviour<ProfileManager>.Instance.ReloadProfile(justifyPremium => { if (callback != null) callback(); });
        }
    }
}
