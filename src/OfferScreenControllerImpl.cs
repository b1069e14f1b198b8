/*
 * Decides which paywall, shop, licensed-content or ad page to show, using the current user's
 * subscription and pay-to-play flags. Methods that return bool report true when they have shown a
 * page or started waiting to show one, so the caller can hold its own flow. When the IAP product
 * list may not be ready, they wait on it through the shared m_Disposable and either show the page
 * or an error popup. A startup event starts a one-second timer that may open a
 * restart-subscription shop for users whose free trial has ended.
 */
using System;
using Utilities;
using UniRx;
using Zenject;
using Privaren.GA;
using Evaluation.Monetization;
using Analysis;
using Privaren.Models;

public class OfferScreenControllerImpl : LegacySingleton<OfferScreenControllerImpl>, OfferScreenController {

    /// <summary>
    /// Passed as pFrom or as the source name to tell the shop or paywall which entry point opened
    /// it.
    /// </summary>
    private const string UPGRADE_BUTTON = "UpgradeButton";
    private const string ONBOARDING_PAYWALL = "OnboardingPaywall";

    private LessonManager            m_LessonManager;
    private IAPSetupManager          m_IAPSetupManager;
    private AdsManager               m_AdsManager;
    private UserManager              m_UserManager;
    /// <summary>
    /// Shared by every product-list wait in this class; each wait assigns it, and the callbacks
    /// dispose it before acting. A new wait replaces the reference held by an earlier one.
    /// </summary>
    private IDisposable              m_Disposable;
    /// <summary>
    /// Holds the post-startup timer so that Dispose or a repeated startup event can cancel it.
    /// </summary>
    private IDisposable              m_StartUpDisposable;

    /// <summary>
    /// Zenject method injection that stores the managers and subscribes to the startup event, which
    /// Dispose unsubscribes.
    /// </summary>
    [Inject]
    public void OfferScreenControllerImp(
        LessonManager               pLessonManager,
        IAPSetupManager             pIAPSetupManager,
        AdsManager                  pAdsManager,
        UserManager                 pUserManager)
    {
        m_LessonManager             = pLessonManager;
        m_IAPSetupManager           = pIAPSetupManager;
        m_AdsManager                = pAdsManager;
        m_UserManager               = pUserManager;

        SyllabusLoadingMenuPage.StartUpCompletedEvent += OnStartUpCompleted;
    }

    /// <summary>
    /// Returns false for users who are not pay-to-play, dummy profiles and active starter plans;
    /// otherwise a page or a wait follows.
    /// </summary>
    public bool ShowOnboardingPaywall(Action pOnPageDone) {
        if (!m_UserManager.Pay2Play) {
            return false;
        }
        if (m_UserManager.IsDummyProfile) {
            return false;
        }
        
        var sub = m_UserManager.Current.Subscription;
        if (sub.StarterPlanActive()) {
            return false;
        }

        // Without products, this waits for the list and then calls itself again, which passes this
        // check once Products is set. It returns true at once because a page or an error popup
        // will follow.
        if (m_IAPSetupManager.Products == null) {
            m_Disposable = m_IAPSetupManager.WaitForProductList(10f).Subscribe (
                pList => {
                    Disposable.SafeDispose(ref m_Disposable);
                    ShowOnboardingPaywall(pOnPageDone);
                },
                e => {
                    Disposable.SafeDispose(ref m_Disposable);
                    GenericWaitingScreen.StopWaiting(null);
                    GenericErrorPopup.Show("Could not download assets.", null);
                }
            );
            return true;
        }

        // Licensed-plan support or the experiment A trial sends the user to the shop rather than
        // the paywall.
        if (LicensedPremiumMenuPage.LicensedContentPlansSupported() || sub.IsLicensedTrialExperimentA()) {
            ShopMenuPage.Show(
                onPageDone: pOnPageDone, 
                pFrom: ONBOARDING_PAYWALL
            );
            return true;
        }

        // The paywall reads products at indexes 1 and 3, so it needs at least 4; with 3 products
        // index 3 would be out of range, so the shop is shown instead.
        if (m_IAPSetupManager.Products.Count < 4) {
            ShopMenuPage.Show(
                onPageDone: pOnPageDone, 
                pFrom: ONBOARDING_PAYWALL
            );
            return true;
        }
        
        PaywallMenuPage.Show(
            enumPaywallMenu: PaywallMenuPage.PaywallType.Onboarding, 
            firstProduct: m_IAPSetupManager.Products [1], 
            yearlyPlan: m_IAPSetupManager.Products[3],
            onClose: pOnPageDone);
        return true;
    }

    /// <summary>
    /// Shown only to non-dummy users with ads, outside experiment A, in an active free trial and
    /// with an onboarding ad. It always waits for the product list first.
    /// </summary>
    public bool ShowOnboardingAd(Action pOnPageDone) {
        if (m_UserManager.IsDummyProfile) return false;
        
        if (m_UserManager.NoAdsPay2Play) {
            return false;
        }

        var sub = m_UserManager.Current.Subscription;
        if (sub.IsLicensedTrialExperimentA()) {
            return false;
        }

        if (!sub.FreeTrialActive()) {
            return false;
        }

        var onboardingAd = m_LessonManager.GetOnboardingAd();
        if (onboardingAd == null) {
            return false;
        }

        m_Disposable = m_IAPSetupManager.WaitForProductList(10f).Subscribe (
            pList => {
                Disposable.SafeDispose(ref m_Disposable);
                if (LicensedPremiumMenuPage.LicensedContentPlansSupported()) {
                    LicensedPremiumMenuPage.Show(
                        completion => {
                            // The completion value from the licensed page is ignored; pOnPageDone
                            // runs whatever it is.
                            if (pOnPageDone != null) {
                                pOnPageDone();
                            }
                        },
                        onboardingAd,
                        null,
                        null,
                        "OnboardingAd",
                        PaywallSource.Onboarding
                    );
                } else {
                    FreeTrialMenuPage.Show(
                        pOnPageDone, 
                        onboardingAd, 
                        true, 
                        source: "OnboardingAd"
                    );
                }
            },
            e => {
                // On a failed wait, no page opens and pOnPageDone runs so onboarding can continue.
                if (pOnPageDone != null) {
                    pOnPageDone();
                }
            }
        );
        return true;
    }

    /// <summary>
    /// Returns false when the ad is skipped; otherwise the ads manager decides and reports.
    /// </summary>
    public bool ShowInterludeAd(Action pOnPageDone) {
        if (ShouldSkipInterludeAd()) return false;
        return m_AdsManager.ShowNextAdAndUpdateProfile(pOnPageDone);
    }

    public bool ShowEndLessonPaywall() {
        var plan = m_UserManager.Current.Subscription;
        if (plan.StarterPlanActive()) {
            return false;
        }
        if (m_AdsManager.ShowFeedbackToUser.Value) {
            return false;
        }
        // OneLesson pay-to-play users get the OneLesson paywall, all others the Soft one.
        var type = m_UserManager.OneLessonPay2Play ? PaywallMenuPage.PaywallType.OneLesson : PaywallMenuPage.PaywallType.Soft;

        // Computed before the wait and captured by the callback, so the subscription state at call
        // time decides the page.
        var showShopPage = LicensedPremiumMenuPage.LicensedContentPlansSupported() || plan.IsLicensedTrialExperimentA() || !plan.FreeTrialActive();

        m_Disposable = m_IAPSetupManager.WaitForProductList(10f).Subscribe (
            pList => {
                Disposable.SafeDispose(ref m_Disposable);
                if (showShopPage) {
                    ShopMenuPage.Show(pFrom: ONBOARDING_PAYWALL);
                } else {
                    // Same 4-product minimum as the onboarding paywall, checked on the list
                    // delivered by the wait.
                    if (pList.Count < 4) {
                        ShopMenuPage.Show(pFrom: ONBOARDING_PAYWALL);
                    }
                    else {
                        PaywallMenuPage.Show(
                            enumPaywallMenu: type,
                            firstProduct: pList[1], 
                            yearlyPlan: pList[3]);
                    }
                }
            },
            e => {
                Disposable.SafeDispose(ref m_Disposable);
                GenericWaitingScreen.StopWaiting(null);
                GenericErrorPopup.Show("Could not download assets.", null);
            }
        );
        return true;
    }

    public bool UpgradeToLicensedContentForSong(SongData pSongData, Action<bool> pCloseCallback) {
        // The callback is checked first, so with a null callback pSongData is never dereferenced;
        // otherwise it must be non-null.
        if ( pCloseCallback != null   &&   pSongData.SongMeta.IsLicensed   &&   !SongDataManager.IsUserAllowedToPlaySong(pSongData) ) {
            LicensedPremiumMenuPage.Show(
                pCloseCallback, 
                null,
                null,
                null,
                "LicensedSongInTask", 
                PaywallSource.Unlock);
            return true;
        }
        return false;
    }

    public bool UpgradeToLicensedContentForTask(Task pTask, Action<bool> pCallback) {
        if (pCallback == null || pTask == null) return false;

        // Free song tasks are never paywalled, even when the song is licensed.
        var shouldAddPaywall = !pTask.IsFreeSongTask && pTask.SongData.SongMeta.IsLicensed && !SongDataManager.IsUserAllowedToPlaySong(pTask.SongData);
        if ( shouldAddPaywall ) {
            LicensedPremiumMenuPage.Show(pCallback, null, null, null, "LicensedSongInTask", PaywallSource.UnlockFromMission);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false only for a starter plan that is not all-inclusive.
    /// </summary>
    public bool ShouldUseLessons() {
        var currentSubscription = m_UserManager.Current.Subscription;

        if (currentSubscription.AllInclusiveActive()) return true;
        return !currentSubscription.StarterPlanActive();
    }

    /// <summary>
    /// Order matters: experiment A goes to the shop, licensed-plan support to the licensed page, no
    /// free trial to the subscription shop, and only an active trial reaches the hard end-lesson
    /// paywall.
    /// </summary>
    public void ShowShopFromSubscribeButton() {
        if (m_IAPSetupManager.Products == null) {
            m_Disposable = m_IAPSetupManager.WaitForProductList(10f).Subscribe (
                pList => {
                    Disposable.SafeDispose(ref m_Disposable);
                    ShowShopFromSubscribeButton();
                },
                e => {
                    Disposable.SafeDispose(ref m_Disposable);
                    GenericWaitingScreen.StopWaiting(null);
                    GenericErrorPopup.Show("Could not download assets.", null);
                }
            );
            return;
        }

        var sub = m_UserManager.Current.Subscription;

        if (sub.IsLicensedTrialExperimentA()) {
            ShopMenuPage.Show(
                pFrom: UPGRADE_BUTTON
            );
            return;
        }

        if (LicensedPremiumMenuPage.LicensedContentPlansSupported()) {
            LicensedPremiumMenuPage.Show(
                null,
                null,
                null,
                null,
                UPGRADE_BUTTON,
                PaywallSource.Default
            );
            return;
        }

        if (!sub.FreeTrialActive()) {
            m_IAPSetupManager.ShowSubscriptionShop(null, null, null, null, null);
            return;
        }

        // Reads products at indexes 1 and 3 directly, with no count check.
        PaywallMenuPage.Show(
            enumPaywallMenu: PaywallMenuPage.PaywallType.HardEndLesson,
            firstProduct: m_IAPSetupManager.Products[1],
            yearlyPlan: m_IAPSetupManager.Products[3]
        );
    }

    /// <summary>
    /// Pay-to-play students whose plan does not cover all instruments get the shop, tagged as
    /// coming from an assignment.
    /// </summary>
    public bool ShowHardPaywallForStudent(Action pOnPageDone) {
        if (!m_UserManager.Pay2Play) {
            return false;
        }

        if (m_UserManager.Current.Subscription.Plan.ForAllInstruments) {
            return false;
        }

        ShopMenuPage.Show(
            onPageDone: pOnPageDone,
            pFrom: "Assignment"
        );

        return true;
    }

    public bool IsLicensedSongFeatureAvailable() {
        var subscription = m_UserManager.Current.Subscription;
        if (subscription.LicensedContentActive()) return true;
        // Without active licensed content, the feature needs both the remote flag and
        // licensed-plan support.
        return ParameterManager.FeatureOptions.LicensedSongs && LicensedPremiumMenuPage.LicensedContentPlansSupported();
    }

    /// <summary>
    /// Unsubscribes from startup and cancels any pending product wait and startup timer.
    /// </summary>
    public override void Dispose() {
        base.Dispose();
        SyllabusLoadingMenuPage.StartUpCompletedEvent -= OnStartUpCompleted;
        Disposable.SafeDispose(ref m_Disposable);
        Disposable.SafeDispose(ref m_StartUpDisposable);
    }

    /// <summary>
    /// Runs from the startup timer. It only acts after the first load, with a user present, outside
    /// experiment A and once the free trial has ended; it then shows the shop with a welcome-back
    /// title. The caller ignores the result.
    /// </summary>
    private bool FreeTrialCancelled() {
        if (!m_UserManager.IsFirstTimeLoaded) {
            return false;
        }

        var user = m_UserManager.Current;
        if (user == null) {
            return false;
        }

        var plan = user.Subscription;

        if (plan.IsLicensedTrialExperimentA()) {
            return false;
        }
        if (!plan.FreeTrialEnded) {
            return false;
        }
        m_Disposable = m_IAPSetupManager.WaitForProductList(10f).Subscribe(
            pList =>
            {
                Disposable.SafeDispose(ref m_Disposable);
                ShopMenuPage.Show(
                    pFrom: "RestartSubscription"
                );
                // The title is set only if showing the shop left an instance to set it on.
                if (MenuPage<ShopMenuPage>.Instance != null) {
                    MenuPage<ShopMenuPage>.Instance.SetManualTitle("Welcome back", "Restart your subscription and pick up where you left off");
                }
            },
            e =>
            {
                Disposable.SafeDispose(ref m_Disposable);
                GenericWaitingScreen.StopWaiting(null);
                GenericErrorPopup.Show("Could not download assets.", null);
            }
        );
        return true;
    }

    /// <summary>
    /// Returns true to skip the interlude ad: when lessons are not in use or not available, or when
    /// the current lesson's scheduler is missing or not completed.
    /// </summary>
    private bool ShouldSkipInterludeAd() {
        if (!ShouldUseLessons()) {
            return true;
        }

        if (!m_LessonManager.LessonsAvailable) {
            return true;
        }

        // Checked before the lesson lookup, so an already visible advertisement page is never
        // skipped, even without a current lesson.
        if (MenuPage<AdvertisementMenuPage>.Visible.Value) {
            return false;
        }

        var lesson = m_LessonManager.GetCurrentLesson();
        if (lesson == null) {
            return true;
        }

        var scheduler = lesson.Scheduler;
        if (scheduler == null) {
            return true;
        }

        return !scheduler.LessonCompleted();
    }

    private void OnStartUpCompleted() {
        // Cancels any earlier timer, so repeated startup events restart a single one-second delay
        // instead of running the check several times.
        Disposable.SafeDispose(ref m_StartUpDisposable);
        m_StartUpDisposable = Observable.Timer(TimeSpan.FromSeconds(1d)).AsSingleUnitObservable().Subscribe(delegate(UniRx.Unit _) { FreeTrialCancelled(); });
    }
}
