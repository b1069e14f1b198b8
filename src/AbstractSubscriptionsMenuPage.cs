/*
 * Base for shop pages: ShowInstance opens the page, stores the ad and tracking context, lays out
 * ad mode, starts population and sends a "Shop Entered" event. Populate shows the loading state
 * and subscribes to the shop manager's ProductsUpdated. If products are already loaded, it fills
 * them at once; otherwise it calls DXUXEMB on the manager and PopulateItems runs when the event
 * fires. Close unsubscribes right away. It then defers the real close and the subclass callbacks
 * until the push-notification prompt observable emits.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public abstract class AbstractSubscriptionsMenuPage<T> : AnimatedMenuPage<T> where T : AbstractSubscriptionsMenuPage<T>
{
        /// <summary>
        /// The bar uses 195 in ad mode or while the billing details button is active, and 150
        /// otherwise (see SetupAdMode).
        /// </summary>
        private const int BottomBarStandardHeight = 150;
        private const int BottomBarHeightInAds = 195;

        [Header("Common Elements")]
        public Text TitleLabel;
        public Fader LoadingIndicator;
        public Fader LoadingFailed;
        public Fader MainContent;
        public Fader BottomButtonsRoot;
        public GameObject CloseButton;
        public GameObject LessonTimeCircle;
        public GameObject BillingDetailsButton;
        public AdvertisementBackground AdvertisementBackground;

        /// <summary>
        /// Context fields set by ShowInstance and read by SetupAdMode, OnBackPressed and
        /// subclasses; they keep their values between shows.
        /// </summary>
        protected AdContent adContent;
        protected bool onboardingMode;
        protected string source;
        protected int? lessonIndex;
        protected int? adIndex;
        
        
        private fWQaNPB shopManager;

        [Inject]
        public void Initialize(fWQaNPB shopManager)
        {
                this.shopManager = shopManager;
        }


        //=====================================================================
        // MenuPage Actions START
        //=====================================================================

        protected void ShowInstance(AdContent adContent, bool onboardingMode, int? lessonIndex, int? adIndex, string source)
        {
                // Open runs before the fields below are assigned, so anything triggered by Open
                // still sees the previous show's values.
                Open();

                this.onboardingMode = onboardingMode;
                this.lessonIndex = lessonIndex;
                this.adIndex = adIndex;
                this.adContent = adContent;
                this.source = source;

                // Ad mode is chosen only by whether adContent is non-null.
                SetupAdMode(adContent != null);
                Populate();

                var trackingData = new Dictionary<string, object>
                {
                        { "Shop Type", GetType().Name }
                };
                
                // The tracking guid is null when the page is shown without an ad.
                var guid = adContent != null ? adContent.AdId : null;
                ShopMenuPage<ShopMenuPage>.AddTrackingData(trackingData, source, lessonIndex, adIndex, guid);

                Analytics.TrackEvent("Shop Entered", trackingData, true, true);
        }

        public static void Hide()
        {
                if (Instance == null)
                {
                        return; // Unity doesn't really care but it destroys the stacktrace.
                }

                Instance.Close();
        }

        public void OnLaterOnOrDismissPressed()
        {
                Close();
        }

        protected override void Close()
        {
                // base.Close and PerformCallbacks wait for the prompt observable; the unsubscribe
                // below runs immediately, before either of them.
                PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.FreePlaytimeReminder, PushPermissionSource.PremiumAd, false).Subscribe(_ =>
                {
                        base.Close();
                        PerformCallbacks();
                });

                shopManager.ProductsUpdated -= OnShoppingProductsChanged;
        }

        protected abstract void PerformCallbacks();

        public abstract void ShowPaymentInfoPage();

        //=====================================================================
        // MenuPage Actions END
        //=====================================================================


        public override void OnBackPressed()
        {
                // Without an ad, back closes normally; with an ad, back works only in the editor
                // or in development mode. The two conditions exclude each other, so base runs at
                // most once.
                if (adContent == null)
                {
                        base.OnBackPressed();
                }

                if (CanSkipDevMode() && adContent != null)
                {
                        base.OnBackPressed();
                }
        }

        private bool CanSkipDevMode()
        {
                return PlatformDefines.Editor || PrivarenSettings.DevelopmentMode;
        }

        protected virtual void SetupAdMode(bool isInAdMode)
        {
                if (isInAdMode)
                {
                        AdvertisementBackground.ShowAdContent(adContent);
                }

                var bottomButtonsRoot = (RectTransform)BottomButtonsRoot.transform;
                // ShowInstance calls this before Populate resets the billing button, so activeSelf
                // here is the value left from earlier, not the one Populate sets.
                var displayInAdMode = isInAdMode || BillingDetailsButton.activeSelf;
                bottomButtonsRoot.SetHeight(displayInAdMode ? BottomBarHeightInAds : BottomBarStandardHeight);

                CloseButton.SetActive(!isInAdMode);

                // Editor and development builds always get a close button, even in ad mode.
                if (CanSkipDevMode())
                {
                        CloseButton.SetActive(true);
                }

                // The lesson time circle shows only for ads outside onboarding.
                LessonTimeCircle.SetActive(isInAdMode && !onboardingMode);
        }

        protected virtual void Populate()
        {
                // Removing before adding keeps a single subscription when Populate runs again on a
                // later show.
                shopManager.ProductsUpdated -= OnShoppingProductsChanged;
                shopManager.ProductsUpdated += OnShoppingProductsChanged;

                LoadingIndicator.Show();
                MainContent.Hide();
                BottomButtonsRoot.Hide();
                LoadingFailed.Hide();

                BillingDetailsButton.SetActive(false);

                // No products yet: request them and wait for ProductsUpdated. The billing details
                // button is only switched on in the else branch.
                if (shopManager.Products == null)
                {
                        shopManager.DXUXEMB();
                }
                else
                {
                        PopulateItems();
                        // Example: on iOS, or when Revenue.YearlyM is true, the button appears and
                        // the next SetupAdMode uses the taller bar.
                        BillingDetailsButton.SetActive(PlatformDefines.IOS || VariableDeclarations.Revenue.YearlyM);
                }
        }

        protected virtual void OnShoppingProductsChanged()
        {
                PopulateItems();
        }

        protected virtual bool PopulateItems()
        {
                var products = shopManager.Products;

                // On failure the loading indicator is not hidden, so both faders stay shown.
                if (products == null)
                {
                        LoadingFailed.Show();
                        return false;
                }

                LoadingIndicator.Hide();
                MainContent.Show();
                BottomButtonsRoot.Show();

                // true tells overriding subclasses that the content is now visible.
                return true;
        }
}
