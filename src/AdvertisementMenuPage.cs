/*
 * Opens the ad page. When licensed content plans are supported, it shows LicensedPremiumMenuPage
 * instead, and that page's completion calls the callback whatever its bool result. Otherwise it
 * creates this page, passes the content to AdvertisementUI and stores the callback. Closing first
 * runs the push-notification prompt, and only when that emits does the page close and call the
 * callback.
 */
using System;
using MusicRepresentations;
using UniRx;

public class AdvertisementMenuPage : AnimatedMenuPage<AdvertisementMenuPage>
{
    public AdvertisementUI AdvertisementUI;
    private Action callback;

    public static void Show(AdContent adContent, bool isBeforeFreePlaytimeReminder, Action callback, int daysSincelastFreeDaily = -1, int firstTimeOpenedDaysAgo = -1)
    {
        if (LicensedPremiumMenuPage.LicensedContentPlansSupported())
        {
            Action<bool> licenseCallback = (premiumLicense) =>
            {
                if (callback != null)
                {
                    callback();
                }
            };
            LicensedPremiumMenuPage.Show(licenseCallback, adContent, daysSincelastFreeDaily, firstTimeOpenedDaysAgo, "NormalAd");
        }
        else
        {
            CreateInstance();
            Instance.ShowInstance(adContent, isBeforeFreePlaytimeReminder, daysSincelastFreeDaily, firstTimeOpenedDaysAgo);
            // Stored after the page opens and read only in Close.
            Instance.callback = callback;
        }
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }

    protected override void Close()
    {
        // The page closes and the callback runs only when this observable emits a value, whatever
        // the value is.
        PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.FreePlaytimeReminder, PushPermissionSource.PremiumAd, false).Subscribe(dontShowAgain =>
        {
            base.Close();

            if (callback != null)
            {
                callback();
            }
        });
    }

    public void OnLaterOnOrDismissPressed()
    {
        Close();
    }

    private void ShowInstance(AdContent adContent, bool isBeforeFreePlaytimeReminder, int daysSincelastFreeDaily = -1, int firstTimeOpenedDaysAgo = -1)
    {
        Open();
        AdvertisementUI.ShowAdContent(adContent, daysSincelastFreeDaily, firstTimeOpenedDaysAgo, isBeforeFreePlaytimeReminder);
    }
}
