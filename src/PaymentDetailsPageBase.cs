/*
 * Shows a billing-explanation page whose heading and body text come from fixed string constants.
 * The static ShowSelectedPlan creates the page instance and passes optional monthly prices and a
 * currency to Open. Open stores them in fields before the parameterless Open override reads them.
 * That override picks one text variant by checking, in order: the YearlyM revenue flag, iOS with
 * the weekly-plan toggle, iOS during a free trial, plain iOS, and otherwise a two-section layout.
 * Only the last case shows the inner heading and divider line; every other branch hides them. Each
 * opening also reports a screen change to analytics.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// T names the concrete page type itself, as PaymentDetailsPage and PaymentDetailsVerticalPage both
/// do, so CreateInstance and Instance below refer to that subclass.
/// </summary>
public abstract class PaymentDetailsPageBase<T> : SimpleMenuPage<T> where T : PaymentDetailsPageBase<T>
{
    /// <summary>
    /// Header and ContentText receive the main heading and body in every branch of Open.
    /// </summary>
    public Text Header;
    public Text ContentText;
    
    /// <summary>
    /// The second section is filled only by the final branch (neither YearlyM nor iOS); every other
    /// branch hides HeaderInner's object.
    /// </summary>
    public Text HeaderInner;
    public Text ContentInner;

    /// <summary>
    /// Divider between the two sections, shown and hidden together with HeaderInner.
    /// </summary>
    public GameObject Line;

    /// <summary>
    /// Null means no price was supplied; with it or the currency missing, the YearlyM branch falls
    /// back to the text without amounts.
    /// </summary>
    private float? monthlyAmmount;
    /// <summary>
    /// Read only in the YearlyM branch, where together with monthlyAmmount and currency it selects
    /// the two-option text.
    /// </summary>
    private float? monthlyAmmountMoreExpensive;
    private string currency;

    private const string RegularTextRecurringHeader = "<b>RECURRING PAYMENT</b>";
    private const string RegularTextRecurringContent = @"To ensure uninterrupted access to Privaren, the monthly and yearly plans are renewed at the current membership rate automatically, until you unsubscribe from the service.";
    private const string RegularTextBillingHeader = "<b>HOW THE BILLING WORKS</b>";
    private const string RegularTextBilldingContent = @"The plans are billed once every billing cycle. For example for yearly plans, the premium plan is billed at the beginning of the year, in one go. 
Much like a semester in a guitar school.";

    private const string IosTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    private const string IosTextContent = @"Both monthly and yearly subscriptions are automatically renewed at their current rate to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account more than 24 hours before your renewal date.

For example, the yearly premium plan is billed every year on the day your subscription started. Much like attending many music schools.";

    private const string IosFreeTrialTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    private const string IosFreeTrialTextContent = @"You will not be charged for your free trial. Once it ends, your subscription will renew automatically unless you cancel it more than 24 hours before the end of your trial period.

Your subscription will renew every year on the day your subscription started to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account.";

    private const string IosFreeTrialWeeklyTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    private const string IosFreeTrialWeeklyTextContent = @"You will not be charged for your free trial. Once it ends, your subscription will renew automatically unless you cancel it more than 24 hours before the end of your trial period.

Your subscription will renew automatically to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account.";
    
    private const string YearlyMFreeTrialTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    /// <summary>
    /// Format slots: {0} trial end date, {1} monthly amount, {2} currency.
    /// </summary>
    private const string YearlyMFreeTrialTextContent = @"If you don’t cancel your trial before {0}, your card will automatically be charged {1} {2} every month for the duration of your yearly contract.
Your contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";
    
    private const string YearlyMSubscriptionTextHeader = "<b>HOW DOES THE BILLING WORK?</b>";
    /// <summary>
    /// Format slots: {0} monthly amount, {1} currency; there is no date slot because this text is
    /// used only when the profile is not on a free trial.
    /// </summary>
    private const string YearlyMSubscriptionTextContent=@"By starting your yearly subsription, you give Privaren permission to automatically charge your card {0} {1} every month for the duration of your yearly contract.

Your contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";

    /// <summary>
    /// Format slots: {0} trial end date, {1} cheaper monthly amount, {2} pricier monthly amount,
    /// {3} currency.
    /// </summary>
    private const string YearlyMSusbcriptionTextTwoOptions =
        @"If you don’t cancel your trial before {0}, your subscription will automatically renew. Depending on the plan you select, your card will be charged {1} or {2} {3} every month for the duration of your yearly contract.

Your contract will renew automatically on your annual renewal date, until you cancel your subscription. Note that cancelling your subscription will not result in a refund for your remaining contract obligation, but you will not be charged for the next yearly contract period.";
    /// <summary>
    /// Has no placeholders, so it is assigned directly rather than formatted.
    /// </summary>
    private const string YearlyMSubscriptionTextContentNoValue=@"The yearly plans are billed in monthly instalments for the duration of the yearly contract.

 The monthly plans are billed monthly and can be canceled anytime.";
    
    /// <summary>
    /// Calling this with no arguments leaves all three values null, so under YearlyM the text
    /// without amounts is shown; the other branches ignore the values anyway.
    /// </summary>
    public static void ShowSelectedPlan(float? monthlyAmmount = null, float? monthlyAmmountMoreExpensive = null, string currency = null)
    {
        CreateInstance(null);
        Instance.Open(monthlyAmmount, monthlyAmmountMoreExpensive, currency);
    }

    /// <summary>
    /// The fields must be set before Open() runs because the override reads them. They persist on
    /// the instance until the next call with arguments.
    /// </summary>
    public void Open(float? monthlyAmmount, float? monthlyAmmountMoreExpensive, string currency)
    {
        this.monthlyAmmount = monthlyAmmount;
        this.currency = currency;
        this.monthlyAmmountMoreExpensive = monthlyAmmountMoreExpensive;
        Open();
    }

    protected override void Open()
    {
        base.Open();
        // When YearlyM is true the price fields alone choose the text, and none of the platform
        // checks below are reached.
        if ((bool)VariableDeclarations.Revenue.YearlyM) {
            // Needs both amounts and the currency; for example amounts 5 and 8 with currency EUR
            // read as "charged 5 or 8 EUR every month".
            if (monthlyAmmount.HasValue && monthlyAmmountMoreExpensive.HasValue && currency != null)
            {
                Header.text = YearlyMSubscriptionTextHeader;
                ContentText.text =
                    string.Format(YearlyMSusbcriptionTextTwoOptions, DateTime.Now.AddDays(7).ToString("MMM dd, yyyy"), monthlyAmmount,
                        monthlyAmmountMoreExpensive, currency);
                HeaderInner.gameObject.SetActive(false);
                Line.SetActive(false);
            }
            else if (monthlyAmmount.HasValue && currency != null)
            {
                // With only one amount, the current profile's free-trial flag decides the text;
                // only the trial variant carries a date.
                if (ProfileManager.Instance.Current.Subscription.OnFreeTrial)
                {
                    Header.text = YearlyMFreeTrialTextHeader;
                    ContentText.text = string.Format(YearlyMFreeTrialTextContent, DateTime.Now.AddDays(7).ToString("MMM dd, yyyy"), monthlyAmmount, currency);
                    HeaderInner.gameObject.SetActive(false);
                    Line.SetActive(false);
                }
                else
                {
                    Header.text = YearlyMSubscriptionTextHeader;
                    ContentText.text = string.Format(YearlyMSubscriptionTextContent, monthlyAmmount, currency);
                    HeaderInner.gameObject.SetActive(false);
                    Line.SetActive(false);
                }
            }
            else
            {
                // Reached when both amounts are missing, or the currency is.
                Header.text = YearlyMSubscriptionTextHeader;
                ContentText.text = YearlyMSubscriptionTextContentNoValue;
                HeaderInner.gameObject.SetActive(false);
                Line.SetActive(false);
            }
        }
        else if (PlatformDefines.IOS && FeatureToggles.WeeklyPlan.IsEnabled) {
            Header.text = IosFreeTrialWeeklyTextHeader;
            ContentText.text = IosFreeTrialWeeklyTextContent;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        }
        else if (PlatformDefines.IOS && ProfileManager.Instance.Current.Subscription.OnFreeTrial)
        {
            Header.text = IosFreeTrialTextHeader;
            ContentText.text = IosFreeTrialTextContent;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        }
        else if (PlatformDefines.IOS)
        {
            Header.text = IosTextHeader;
            ContentText.text = IosTextContent;
            HeaderInner.gameObject.SetActive(false);
            Line.SetActive(false);
        }
        else
        {
            // This is the only branch that uses the second section, so it re-enables HeaderInner
            // and Line, which an earlier opening may have hidden.
            Header.text = RegularTextRecurringHeader;
            ContentText.text = RegularTextRecurringContent; 
            HeaderInner.text = RegularTextBillingHeader;
            ContentInner.text = RegularTextBilldingContent;
            HeaderInner.gameObject.SetActive(true);
            Line.SetActive(true);
        }

        // Runs after the texts are set, whichever branch was taken.
        AnalyticsManager.TrackScreenChange("Billing Details", null);
    }

}
