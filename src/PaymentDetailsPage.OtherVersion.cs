/*
 * Each time the page opens it fills Message with one of four fixed billing texts, chosen from the
 * platform, the weekly-plan experiment and free-trial availability. Line is shown only with the
 * non-iOS text.
 */
using UnityEngine;
using UnityEngine.UI;

public class PaymentDetailsPage : SimpleMenuPage<PaymentDetailsPage>
{
    /// <summary>
    /// Shown on every non-iOS platform, and the only variant shown with Line visible.
    /// </summary>
    private const string RegularText =
        "<b>RECURRING PAYMENT</b>\n" +
        "To ensure uninterrupted access to Privaren, the monthly and yearly plans are renewed at the current membership rate automatically, until you unsubscribe from the service.\n\n" +
        "<b>HOW THE BILLING WORKS</b>\n" +
        "The plans are billed once every billing cycle. For example for yearly plans, the premium plan is billed at the beginning of the year, in one go. \n" +
        "Much like a semester in a guitar school.";

    private const string IosText =
        "<b>HOW DOES THE BILLING WORK?</b>\n\n" +
        "Both monthly and yearly subscriptions are automatically renewed at their current rate to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account more than 24 hours before your renewal date.\n\n" +
        "For example, the yearly premium plan is billed every year on the day your subscription started. Much like attending many music schools.";

    private const string IosFreeTrialText =
        "<b>HOW DOES THE BILLING WORK?</b>\n\n" +
        "You will not be charged for your free trial. Once it ends, your subscription will renew automatically unless you cancel it more than 24 hours before the end of your trial period.\n\n" +
        "Your subscription will renew every year on the day your subscription started to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account.";

    /// <summary>
    /// Used on iOS whenever the weekly-plan experiment is enabled, whether or not a free trial is
    /// available.
    /// </summary>
    private const string IosFreeTrialWeeklyPlanText =
        "<b>HOW DOES THE BILLING WORK?</b>\n\n" +
        "You will not be charged for your free trial. Once it ends, your subscription will renew automatically unless you cancel it more than 24 hours before the end of your trial period.\n\n" +
        "Your subscription will renew automatically to ensure uninterrupted access to Privaren. You can cancel your renewal anytime from your iTunes account.";

    public Text Message;

    public GameObject Line;

    /// <summary>
    /// base.Open runs before the text is chosen, so the branches below decide the final Message and
    /// Line state.
    /// </summary>
    protected override void Open()
    {
        base.Open();

        // Order matters: the weekly-plan check comes before the free-trial check, so the weekly
        // text wins when both apply on iOS.
        if (PlatformDefines.IOS && Experiments.WeeklyPlan.IsEnabled)
        {
            Message.text = IosFreeTrialWeeklyPlanText;
            Line.SetActive(false);
        }
        else if (PlatformDefines.IOS && FreeTrialManager.IsFreeTrialAvailable())
        {
            Message.text = IosFreeTrialText;
            Line.SetActive(false);
        }
        else if (PlatformDefines.IOS)
        {
            Message.text = IosText;
            Line.SetActive(false);
        }
        else
        {
            Message.text = RegularText;
            Line.SetActive(true);
        }
    }
}
