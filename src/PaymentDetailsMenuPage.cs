/*
 * Shows a billing-explanation page whose header and body text are picked from fixed strings,
 * according to a revenue flag, the platform, the current profile's free-trial state and whatever
 * price data the caller passed. The static Show creates an instance and hands the amounts and
 * currency to ShowInstance. ShowInstance stores them in fields, optionally swaps the scaler's
 * reference resolution, then calls Open. Open reads those fields after the base class has opened
 * the page, so they must be set before it runs. Each branch also decides whether the second header
 * and the divider line are visible, and only the last fallback branch fills and shows them.
 */
using System;
using UnityEngine;
using Zenject;

public class PaymentDetailsMenuPage : AnimatedMenuPage<PaymentDetailsMenuPage> {
    private const string RegularTextRecurringHeader = "<b>RECURRING PAYMENT</b>";
    private const string RegularTextRecurringContent = "To ensure uninterrupted access to Privaren, the monthly and yearly plans are renewed at the current membership rate automatically, until you unsubscribe from the service.";

    private const string RegularTextBillingHeader = "<b>HOW THE BILLING WORKS</b>";
    private const string RegularTextBilldingContent = "The plans are billed once every billing cycle. For example for yearly plans, the premium plan is billed at the beginning of the year, in one go. \nMuch like a semester in a guitar school.";

    private const string IosTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    private const string IosTextContent = "Payment will be charged to iTunes Account at confirmation of purchase. Both monthly and yearly subscriptions are automatically renewed at their current rate to ensure uninterrupted access to Privaren. For example, the yearly premium plan is billed every year on the day your subscription started. Much like attending many music schools.\n\nYou can manage your subscription and turn off auto-renewal in your iTunes account more than 24 hours before your renewal date.";

    private const string IosFreeTrialTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    private const string IosFreeTrialTextContent = "You will not be charged for your free trial. Once it ends, your subscription will renew automatically unless you cancel it more than 24 hours before the end of your trial period. Payment will be charged to your iTunes account.\n\nYour subscription will renew every year on the day your subscription started to ensure uninterrupted access to Privaren. You can manage your subscription and turn off auto-renewal in your iTunes account.";

    private const string YearlyMFreeTrialTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    /// <summary>
    /// Format slots: {0} is the trial-end date, {1} the monthly amount and {2} the currency code.
    /// </summary>
    private const string YearlyMFreeTrialTextContent = "If you don’t cancel your trial before {0}, your card will automatically be charged {1} {2} every month for the duration of your yearly contract.\nYour contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";

    private const string YearlyMSubscriptionTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    /// <summary>
    /// Format slots: {0} is the monthly amount and {1} the currency code; there is no date, because
    /// this text is for users not on a free trial.
    /// </summary>
    private const string YearlyMSubscriptionTextContent = "By starting your yearly subsription, you give Privaren permission to automatically charge your card {0} {1} every month for the duration of your yearly contract.\n\nYour contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";

    /// <summary>
    /// Format slots: {0} is the trial-end date, {1} the cheaper monthly amount, {2} the more
    /// expensive one and {3} the currency code.
    /// </summary>
    private const string YearlyMSusbcriptionTextTwoOptions = "If you don’t cancel your trial before {0}, your subscription will automatically renew. Depending on the plan you select, your card will be charged {1} or {2} {3} every month for the duration of your yearly contract.\n\nYour contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";

    /// <summary>
    /// Used when the yearly-monthly flag is on but no amount or currency was supplied, so it
    /// carries no figures.
    /// </summary>
    private const string YearlyMSubscriptionTextContentNoValue = "The yearly plans are billed in monthly instalments for the duration of the yearly contract.\n\n The monthly plans are billed monthly and can be canceled anytime.";

    public UnityEngine.UI.Text Header;
    public UnityEngine.UI.Text ContentText;

    public UnityEngine.UI.Text HeaderInner;
    public UnityEngine.UI.Text ContentInner;
    public GameObject Line;
    public UnityEngine.UI.CanvasScaler Scaler;

    /// <summary>
    /// Null means the caller supplied no price, and Open then picks a text without figures instead
    /// of formatting a missing value.
    /// </summary>
    private float? monthlyAmount;
    private float? monthlyAmountMoreExpensive;
    private string currency;

    private ProfileManager profileManager;

    [Inject]
    public void InjectDependencies(ProfileManager profileManager) {
        this.profileManager = profileManager;
    }

    /// <summary>
    /// Every parameter is optional. Called with none, the yearly-monthly branches skip to the
    /// figure-free text, and the other branches never use the values.
    /// </summary>
    public static void Show(float? monthlyAmount = null, float? moreExpensiveMonthyCost = null, string currencyCode = null, bool swapResolution = false) {
        CreateInstance().ShowInstance(monthlyAmount, moreExpensiveMonthyCost, currencyCode, swapResolution);
    }

    public void ShowInstance(float? monthlyAmount, float? moreExpensiveMonthyCost, string currencyCode, bool swapResolution) {
        this.monthlyAmount = monthlyAmount;
        this.currency = currencyCode;
        this.monthlyAmountMoreExpensive = moreExpensiveMonthyCost;

        // Exchanges width and height, so a reference of (1080, 1920) becomes (1920, 1080). Doing
        // it again on the same scaler swaps it back.
        if (swapResolution) {
            Scaler.referenceResolution = new Vector2(Scaler.referenceResolution.y, Scaler.referenceResolution.x);
        }

        Open();
    }

    protected override void Open() {
        base.Open();

        // Branches go from most to least specific. This first one needs both amounts and the
        // currency, so if only the more expensive amount is missing, the next branch handles it.
        // The date is seven days after the local current time, shown as abbreviated month,
        // two-digit day and four-digit year.
        if (VariableDeclarations.Revenue.YearlyM && monthlyAmount != null && monthlyAmountMoreExpensive != null && currency != null) {
            Header.text = YearlyMSubscriptionTextHeader;
            ContentText.text = String.Format(YearlyMSusbcriptionTextTwoOptions, DateTime.Now.AddDays(7).ToString("MMM dd, yyyy"), monthlyAmount, monthlyAmountMoreExpensive, currency);
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        } else if (VariableDeclarations.Revenue.YearlyM && monthlyAmount != null && currency != null) {
            // Reads the profile through the injected ProfileManager, so InjectDependencies must
            // have run before Open reaches this branch or the iOS branches.
            if (profileManager.Current.Subscription.OnFreeTrial) {
                Header.text = YearlyMFreeTrialTextHeader;
                ContentText.text = String.Format(YearlyMFreeTrialTextContent, DateTime.Now.AddDays(7).ToString("MMM dd, yyyy"), monthlyAmount, currency);
                HeaderInner.gameObject.SetActive(false);
                Line.SetActive(false);
            }
            else {
                Header.text = YearlyMSubscriptionTextHeader;
                ContentText.text = String.Format(YearlyMSubscriptionTextContent, monthlyAmount, currency);
                HeaderInner.gameObject.SetActive(false);
                Line.SetActive(false);
            }
        } else if (VariableDeclarations.Revenue.YearlyM) {
            Header.text = YearlyMSubscriptionTextHeader;
            ContentText.text = YearlyMSubscriptionTextContentNoValue;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        } else if (PlatformDefines.IOS && profileManager.Current.Subscription.OnFreeTrial) {
            Header.text = IosFreeTrialTextHeader;
            ContentText.text = IosFreeTrialTextContent;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        } else if (PlatformDefines.IOS) {
            Header.text = IosTextHeader;
            ContentText.text = IosTextContent;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);

        } else {
            // This fallback is the only branch that fills the inner header and inner content and
            // makes them and the divider line visible. Every other branch hides them.
            Header.text = RegularTextRecurringHeader;
            ContentText.text = RegularTextRecurringContent;
            HeaderInner.text = RegularTextBillingHeader;
            ContentInner.text = RegularTextBilldingContent;
            HeaderInner.gameObject.SetActive(true);
            Line.SetActive(true);
        }

        // Logged on every Open, whichever branch chose the text.
        Analytics.LogPageView("Billing Details");
    }
}
