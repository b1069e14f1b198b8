/*
 * Shows a post-purchase confirmation popup and refreshes the player's profile when it closes. If
 * the stored email is missing or has no @, closing opens the add-email page with a profile reload
 * as its callback. Otherwise the profile reloads, and the stored callback runs once the reload
 * completes.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public class PremiumPurchasedMenu : AnimatedMenuPage<PremiumPurchasedMenu>
{
    private Action callback;

    public Text Title;
    public Text Message;

    public static void Show(Action onClosed = null)
    {
        CreateInstance();

        Instance.Open(onClosed);
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected void Open(Action onClosed)
    {
        base.Open();

        callback = onClosed;

        // With this toggle on, a welcome title and message replace the texts set on the prefab.
        if (FeatureToggles.BlockAfterOnboarding.IsEnabled)
        {
            Title.text = "Welcome to Privaren";
            Message.text = "Great to have you rocking with us. Let’s get playing!";
        }
    }

    protected override void Close()
    {
        base.Close();

        var email = SingletonBehaviour<ProfileManager>.Instance.Current.Email;
        if (string.IsNullOrEmpty(email) || email.Contains("@") == false)
        {
            AuthAddEmailMenuPage.Show(SingletonBehaviour<ProfileManager>.Instance.ReloadProfile);
        }
        else
        {
            SingletonBehaviour<ProfileManager>.Instance.ReloadProfile((_, __) =>
            {
                if (callback != null)
                {
                    callback();
                }
            });
        }
    }
}
