/*
 * Decides whether the daily free-lesson limit page should appear and shows it. When the WeeklyPlan
 * flag is on, it shows the weekly free trial page instead. Zenject injects the shop manager, which
 * StartFreeTrial uses to start the purchase before closing the page. The message is filled in with
 * the free trial length on every open.
 */
using UnityEngine.UI;
using Zenject;

public class HardPaywallMenuPage : AnimatedMenuPage<HardPaywallMenuPage>
{
    private const int MaxLessonNumber = 6;
    private const string MessageText = "Your free lesson time for today is up. Come back tomorrow or start your {0}-day premium trial to get unlimited lesson time.";
    /// <summary>
    /// Passed as the source both to the weekly trial page and to the purchase, so both routes
    /// report the same origin.
    /// </summary>
    public const string HardPaywallSource = "HardPaywall";

    public Text Message;
    
    private IShopManager shopManager;

    [Inject]
    public void Initialize(IShopManager shopManager)
    {
        this.shopManager = shopManager;
    }

    public static void Show()
    {
        if(FeatureFlags.WeeklyPlan.IsEnabled)
        {
            WeeklyFreeTrialMenuPage.Show(source:HardPaywallSource);
        }
        else
        {
            CreateInstance();
            Instance.Open();
        }
    }
    
    public static bool ShouldBeShown()
    {
        // With WeeklyPlan off, the paywall needs its unlock and applies only up to lesson 6. With
        // it on, any active subscription suppresses it. Both paths then depend on
        // NoFeedbackToUser.
        if(FeatureFlags.WeeklyPlan.IsDisabled)
        {
            if(!FeatureUnlocks.IsHardPaywallEnabled())
            {
                return false;
            }
            

            if(GameState.CurrentLessonNumber > MaxLessonNumber)
            {
                return false;
            }
        }
        else
        {
            if (ProfileManager.Instance.Current.Subscription.HasAnyActiveSubscription())
            {
                return false;
            }
        }
    
        return GratitudeManager.Instance.NoFeedbackToUser;
    }

    protected override void Open()
    {
        base.Open();
        Message.text = string.Format(MessageText, FeatureUnlocks.FreeTrialLength);
    }

    public void StartFreeTrial()
    {
        shopManager.MakePurchase(false, source:HardPaywallSource);
        Close();
    }
}
