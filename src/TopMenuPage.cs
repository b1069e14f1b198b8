/*
 * A top-level page that is opened after asking MenuManager to hide the other menus. Each opening
 * also shows any pending returning-user popup and failed-payment popup flagged on ProfileManager.
 * It clears each flag after showing its popup, so each popup appears only once. The back button
 * shows the exit question instead of closing the page.
 */
using UnityEngine;
using UniRx;

public class TopMenuPage<T> : AnimatedMenuPage<T> where T : TopMenuPage<T>
{
    /// <summary>
    /// Static per page type T, so each top page type has its own notification counter.
    /// </summary>
    public static BindableReferenceType<T> NotificationHandler = new BindableReferenceType<T>();

    public static void Show()
    {
        CreateInstance();
        Instance.ShowInstance();
    }

    void ShowInstance()
    {
        SingletonBehaviour<MenuManager>.Instance.HideMenus(this);

        Open();

        // The popups are shown after Open, so they open on top of this page.
        if (SingletonBehaviour<ProfileManager>.Instance.ShouldShowReturningWeeklyPopup)
        {
            SimpleMenuPage<WeeklyPlanReturningUser>.Show();
            SingletonBehaviour<ProfileManager>.Instance.ShouldShowReturningWeeklyPopup = false;
        }

        if (SingletonBehaviour<ProfileManager>.Instance.ShouldShowFailedPaymentPopUp)
        {
            FailedPaymentsNotificationPage.Show("Login Popup");
            SingletonBehaviour<ProfileManager>.Instance.ShouldShowFailedPaymentPopUp = false;
        }
    }

    public override void OnBackPressed()
    {
        MenuManager.ShowExitQuestion();
    }
}
