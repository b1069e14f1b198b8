/*
 * Paywall page for when free lesson time runs out; with the weekly-plan toggle on, Show opens the
 * weekly free-trial page instead. ShouldBeShown returns false during a running daily lesson.
 * Otherwise, with the toggle off, it requires AcMEHGf.FreeTrialExperiments and a lesson number of
 * 6 or below; with it on, an unsubscribed profile. Both paths end on AdLessonController's
 * NoFeedbackToUser.
 */
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 1591
public class HardPaywallMenuPage : AnimatedMenuPage<HardPaywallMenuPage>
{
    private const int MaxLessonNumber = 6;
    private const int TrialDays = 7;
    private const string MessageText = "Your free lesson time for today is up. Come back tomorrow or start your {0}-day premium trial to get unlimited lesson time.";

    public Text Message;

    public static void Show()
    {
        if (FeatureToggles.WeeklyPlan.IsEnabled)
        {
            WeeklyFreeTrialMenuPage.Show();
            return;
        }

        CreateInstance();
        Instance.Open();
    }

    public static bool ShouldBeShown()
    {
        if (DailyLesson.IsStageRunning)
        {
            return false;
        }

        if (FeatureToggles.WeeklyPlan.IsDisabled)
        {
            if (!AcMEHGf.FreeTrialExperiments)
            {
                return false;
            }

            if (PrivarenSettings.CurrentLessonNumber > MaxLessonNumber)
            {
                return false;
            }
        }
        else
        {
            if (SingletonBehaviour<ProfileManager>.Instance.Current.IsSubscribed())
            {
                return false;
            }
        }

        return AdLessonController.Instance.NoFeedbackToUser;
    }

    protected override void Open()
    {
        base.Open();
        // Fills {0} with TrialDays, giving the "7-day premium trial" wording.
        Message.text = string.Format(MessageText, TrialDays);
    }

    /// <summary>
    /// Opens the shop before closing this page.
    /// </summary>
    public void StartFreeTrial()
    {
        ShopMenuPage.Show();
        Close();
    }
}
