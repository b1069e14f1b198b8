/*
 * Turns subscription notifications from NotificationsManager into UI reactions and republishes
 * them as SubscriptionNotification values. The constructor wires the stream, so handling starts as
 * soon as the object is built. OnNotification branches on Data.Type, shows any matching popup or
 * page, raises SubscribedCallBack and the subject, then reloads the profile and may set a default
 * genre. ShowPlanUpgraded also lets other callers supply their own continuation.
 */
using System;
using UniRx;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// Reacts to DataNotification&lt;SubscriptionInfoData&gt; notifications. OfType drops every other notification type.
/// </summary>
public class SubscriptionNotificationHandler : IManagingSubscription {
    private ZenjectSceneLoader sceneLoader;
    private NotificationsManager notificationService;
    private fWQaNPB premiumService;
    /// <summary>
    /// Stream behind SubscriptionNotifications; it emits only from OnNotification.
    /// </summary>
    private readonly Subject<SubscriptionNotification> subscriptionNotifications = new Subject<SubscriptionNotification>();

    /// <summary>
    /// Invoked on a subscribed notification, after the purchased menu is shown and before the
    /// subject emits.
    /// </summary>
    public Action SubscribedCallBack;

    public IObservable<SubscriptionNotification> SubscriptionNotifications {
        get { return subscriptionNotifications; }
    }

    public SubscriptionNotificationHandler(ZenjectSceneLoader sceneLoader, NotificationsManager notificationService, fWQaNPB premiumService) {
        this.sceneLoader = sceneLoader;
        this.notificationService = notificationService;
        this.premiumService = premiumService;
        this.notificationService.IncomingNotifications
            .OfType<Notification, DataNotification<SubscriptionInfoData>>()
            .Subscribe(OnNotification);
    }

    private void OnNotification(DataNotification<SubscriptionInfoData> notification) {
        // Types other than the four handled here emit nothing but still reach the profile reload
        // below.
        if (notification.Data.Type == "subscribed") {
            PremiumPurchasedMenu.Show(OnPremiumPurchasedClosed);
            if (SubscribedCallBack != null) {
                SubscribedCallBack();
            }
            subscriptionNotifications.OnNext(SubscriptionNotification.Subscribed);
        } else if (notification.Data.Type == "unsubscribed") {
            // The active scene is reloaded only where licensed content plans are supported; the
            // subject emits in either case.
            if (LicensedPremiumMenuPage.LicensedContentPlansSupported()) {
                ReloadActiveScene();
            }
            subscriptionNotifications.OnNext(SubscriptionNotification.Unsubscribed);
        } else if (notification.Data.Type == "upgraded") {
            ShowPlanUpgraded(null);
            subscriptionNotifications.OnNext(SubscriptionNotification.Upgraded);
        } else if (notification.Data.Type == "incident_cleared") {
            FailedPaymentsNotificationPage.Hide();
            subscriptionNotifications.OnNext(SubscriptionNotification.PaymentIncidentCleared);
        }

        // Runs for every notification, whatever its type.
        SingletonBehaviour<ProfileManager>.Instance.ReloadProfile();

        // Sets Rock only outside onboarding, when the licensed song feature is available and the
        // genre is still at its default value.
        if (!OnboardingManager.InOnboardingMode && SongDataManager.IsLicensedSongFeatureAvailable() && GenrePreferences.Genre == default(Genre)) {
            GenrePreferences.Genre = Genre.Rock;
        }
    }

    /// <summary>
    /// Any button press reloads the profile, then runs callback if one is given. With none, as from
    /// OnNotification, it reopens the guided mission page for its current mission if that page is
    /// in the menu stack, otherwise it shows the syllabus page. The reload's success and status are
    /// ignored.
    /// </summary>
    public void ShowPlanUpgraded(Action callback = null) {
        GenericChoicePopup.Show(string.Empty, "Plan upgraded successfully!", new[] { "OK" },
            choice =>
            {
                SingletonBehaviour<ProfileManager>.Instance.ReloadProfile((success, status) =>
                {
                    if (callback != null) {
                        callback();
                    } else if (SingletonBehaviour<MenuManager>.Instance.IsInStack(MenuPage<GuidedMissionMenuPage>.Instance)) {
                        premiumService.AXSYBfB(true);
                        GuidedMissionMenuPage.Show(MenuPage<GuidedMissionMenuPage>.Instance.Mission.Id, true);
                    } else {
                        TopMenuPage<SyllabusMenuPage>.Show();
                    }
                });
            });
    }

    /// <summary>
    /// Loads the active scene again by name through the Zenject loader.
    /// </summary>
    private void ReloadActiveScene() {
        Scene activeScene = SceneManager.GetActiveScene();
        sceneLoader.LoadScene(activeScene.name);
    }

    /// <summary>
    /// Passed to PremiumPurchasedMenu.Show in OnNotification.
    /// </summary>
    private void OnPremiumPurchasedClosed() {
        premiumService.AXSYBfB(true);
    }
}
