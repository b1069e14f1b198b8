/*
 * Builds a menu for picking how long today's lesson is, where each button shows an option's
 * minutes and name. Premium options are dimmed and locked for non-premium profiles, and clicking a
 * locked button opens the shop instead of selecting it. An unlocked click runs the base click
 * handling, logs an analytics event and then hands the extent to DailyLesson.SetBlueprint through
 * the menu. In development mode a one-minute test option comes before the catalogue entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonExtent : SchedulingOption
{
    public DailyLessonExtent(int minutes, string name, bool premium) : base(minutes, name)
    {
        Premium = premium;
    }

    public bool Premium { get; private set; }
}

public class DailyLessonExtentToggleButton : DailyLessonOptionToggleButton<DailyLessonExtent>
{
    public Text Length;
    public Text Name;
    public GameObject LockedRoot;

    public override void Initialize(DailyLessonExtent extent, Color color, System.Action<DailyLessonExtent> onClicked = null)
    {
        base.Initialize(extent, color, onClicked);
        Length.text = string.Format("{0} minutes", extent.Value);
        Name.text = extent.Name;
        CheckIfLocked();
    }

    /// <summary>
    /// Rechecks whenever the button is shown again, so a change in the profile's premium state is
    /// picked up.
    /// </summary>
    private void OnEnable()
    {
        CheckIfLocked();
    }

    private void CheckIfLocked()
    {
        // A null Model leaves the button unlocked.
        Lock(Model != null && Model.Premium && !SingletonBehaviour<ProfileManager>.Instance.Current.IsPremium());
    }

    private void Lock(bool locked)
    {
        LockedRoot.SetActive(locked);
        ColorExtensions.SetAlpha(Length, locked ? 0.5f : 1f);
        ColorExtensions.SetAlpha(Name, locked ? 0.5f : 1f);
    }

    public override void OnClicked()
    {
        // LockedRoot's active state is the only lock flag that is read, so clicks follow whatever
        // Lock last set.
        if (LockedRoot.activeSelf)
        {
            ShopMenuPage.Show(false, null);
            return;
        }

        base.OnClicked();
        Analytics.TrackEvent("Daily Lesson Length " + Model.Value,
            new Dictionary<string, string> {{"Source", "Daily Lesson Time Selection"}}, true, true);
    }
}

public class DailyExtentSelectionMenu : DailyLessonChoiceMenu<DailyLessonExtent, DailyLessonExtentToggleButton>
{
    private const string Headline = "How much time do you have today?";
    public override void Initialize()
    {
        if (PrivarenSettings.DevelopmentMode)
        {
            var options = new List<DailyLessonExtent> { new DailyLessonExtent(1, "Tester", false) };
            options.AddRange(DailyLessonBlueprint.ExtentCatalogue);
            Initialize(options, Headline, null);
        }
        else
        {
            Initialize(DailyLessonBlueprint.ExtentCatalogue, Headline, null);
        }
    }

    protected override void OnOptionClicked(DailyLessonExtent extent)
    {
        DailyLesson.SetBlueprint(extent);
    }
}
