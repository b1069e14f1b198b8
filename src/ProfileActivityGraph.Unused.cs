/*
 * Builds a horizontally scrolling bar graph of profile activity at daily or weekly granularity.
 * Extension methods flatten weeks into days sorted by date, pair each bar with a label, and format
 * activity types for display and requests. As the user scrolls, the graph rewrites the heading
 * from the range of visible bars. The subheading follows the granularity and whether the current
 * week is in view. While more history exists, pulling past the left edge fetches older weeks and
 * prepends them without moving the scroll position.
 */
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public static class ActivityGraphExtensions
{
    /// <summary>
    /// Days from all weeks are merged and sorted by date, so the result is in date order even if
    /// the weeks or their day dictionaries are not.
    /// </summary>
    public static ActivityData.DayActivity[] ToDailyActivities(this ActivityData.WeekActivity[] weeks)
    {
        return weeks
            .SelectMany(week => week.DailyActivity.Values)
            .OrderBy(day => day.Date)
            .ToArray();
    }

    public static ActivityBarData[] WithWeekLabels(this ActivityData.WeekActivity[] weeks)
    {
        int? year = null;
        int currentYear = ActivityData.CurrentDate.Year;
        var labels = weeks
            .Select(week =>
            {
                if (year == null)
                    year = currentYear;
                // A label gets a "(year)" suffix only when the tracked year differs from the
                // current year; otherwise it is the bare week number.
                return year != currentYear
                    ? string.Format("{0} ({1})", week.WeekNumber, year)
                    : week.WeekNumber.ToString();
            })
            .ToArray();
        // Labels are built into an array first and paired by index, so label i always belongs to
        // week i.
        return weeks
            .Select((activity, index) => new ActivityBarData(activity, labels[index]))
            .ToArray();
    }

    public static ActivityBarData[] WithDayLabels(this ActivityData.DayActivity[] days)
    {
        int? month = null;
        var labels = days
            .Select(day =>
            {
                // Days in the ongoing week get weekday keys chosen by their position in the week,
                // and they leave the month tracker unchanged.
                if (day.ParentWeeklyActivity.IsOngoing)
                    return ActivityData.DayStringKeys[day.IndexInWeek];
                else if (month == null || month != day.Date.Month)
                {
                    // The first day handled and the first day of each new month get a
                    // month-and-day label such as "Mar 1"; later days in the same month show only
                    // the day number.
                    month = day.Date.Month;
                    return day.Date.ToString("MMM d");
                }
                return day.Date.Day.ToString();
            })
            .ToArray();
        return days
            .Select((activity, index) => new ActivityBarData(activity, labels[index]))
            .ToArray();
    }

    /// Convert seconds to minutes.
    public static int ScaleActivity(this ActivityType activityType, int value)
    {
        // Only time values are converted; counts for other types pass through unchanged.
        if (activityType != ActivityType.Time)
            return value;
        float a = (float)TimeSpan.FromSeconds(value).TotalMinutes;
        // Any fraction of a minute counts as 1, and larger values are truncated: 30 seconds gives
        // 0.5, so 1; 150 seconds gives 2.5, so 2; 0 gives 0.
        return a > 0 && a < 1 ? 1 : (int)a;
    }

    public static string ToDisplayString(this ActivityType activityType)
    {
        if (activityType == ActivityType.Notes)
            return "Notes & chords";
        return activityType.ToString();
    }

    public static string ToChartString(this ActivityType activityType)
    {
        // Matches the display string except that time is labelled by its unit.
        switch (activityType)
        {
            case ActivityType.Time:
                return "Minutes";
            case ActivityType.Notes:
                return "Notes & chords";
            default:
                return activityType.ToString();
        }
    }

    public static string GetUnitSuffix(this ActivityType activityType)
    {
        if (activityType == ActivityType.Time)
            return " min";
        return string.Empty;
    }

    public static string ToApiString(this ActivityType activityType)
    {
        // The enum name in lower case, so Notes becomes "notes".
        return activityType.ToString().ToLower();
    }
}

public class ProfileActivityGraph
    : ScrollableBarGraph<ProfileActivityGraphBar, BarGraphScaleMark>
{
    /// <summary>
    /// Pull distance that fills the indicator completely and starts a fetch; the pull magnitude is
    /// divided by it to get progress.
    /// </summary>
    private const float PullMagnitudeForFetching = 135;
    private const string DayDateFormat = "MMM d";
    [SerializeField] private Text subheading = null;
    [SerializeField] private Image shadow = null;
    [SerializeField] private CanvasGroup modal = null;
    [SerializeField] private CanvasGroup loadingIndicator = null;
    [SerializeField] private CanvasGroup pullingIndicator = null;
    [SerializeField] private Image pullingMagnitudeIndicator = null;

    /// <summary>
    /// Set while a history request runs; it blocks overlapping requests and drives the loading
    /// shade.
    /// </summary>
    private BoolReactiveProperty isLoading = new BoolReactiveProperty();
    private ActivityData activity;
    private ActivityGranularity? lastChosenGranularity = null;
    private Tween modalTween;
    /// <summary>
    /// Kept apart from AddTo so the pull subscription can be disposed as soon as no more history
    /// remains.
    /// </summary>
    private IDisposable pullingHandle;

    public void Plot(ActivityData profileActivity, ActivityGranularity granularity)
    {
        BarGraphData[] barData = granularity == ActivityGranularity.Daily
            ? ActivityGraphExtensions.WithDayLabels(ActivityGraphExtensions.ToDailyActivities(profileActivity.GetAllWeeks()))
            : ActivityGraphExtensions.WithWeekLabels(profileActivity.GetAllWeeks());
        // Stored for GetSubheadingText, which reads this week's and the all-time counts from it.
        activity = profileActivity;
        // The scroll position is kept only when replotting with the same granularity as last time;
        // the first plot, or a switch between daily and weekly, resets it.
        shouldScrollingPositionStay = lastChosenGranularity != null
            && lastChosenGranularity == granularity;
        lastChosenGranularity = granularity;
        Plot(barData, true);
    }

    protected override void Initialize(bool refresh)
    {
        startNormalizedPosition = 1;
        // The pull indicator and the shadow start hidden; they only appear while pulling or
        // loading.
        pullingIndicator.alpha = 0;
        ColorExtensions.SetAlpha(shadow, 0);
        base.Initialize(refresh);
        int currentYear = ActivityData.CurrentDate.Year;

        // Subheading text.
        var isThisWeekShown = new BoolReactiveProperty(ProfileActivityView.Granularity.Value == ActivityGranularity.Daily);

        // Heading text updating as the user scrolls.
        frugalScrollRect
            .OnIndexingChanged
            .Subscribe(firstIndex =>
            {
                // The first index moves one bar right (except at the start) and the last one bar
                // left (except at either end), which drops the edge bars. With 20 bars, a first
                // index of 5 and 7 full units, the range is 6 to 12. With a first index of 13 it
                // becomes 14 to 19.
                firstIndex += firstIndex == 0 ? 0 : 1;
                int lastIndex = Mathf.Clamp(firstIndex + frugalScrollRect.MaxFullUnitsInViewport, 0, data.Length - 1);
                lastIndex = (lastIndex < data.Length - 1 && lastIndex > 0) ? lastIndex - 1 : lastIndex;
                var firstBar = (ActivityBarData)data[firstIndex];
                var lastBar = (ActivityBarData)data[lastIndex];
                DateTime firstDate = firstBar.Date;
                DateTime lastDate = lastBar.Date;
                switch (ProfileActivityView.Granularity.Value)
                {
                    case ActivityGranularity.Daily:
                        // Reaching the final bar means the current week is in view, which also
                        // turns on the active-days subheading.
                        if (lastIndex >= data.Length - 1)
                        {
                            heading.text = "This week";
                            isThisWeekShown.Value = true;
                        }
                        else
                        {
                            heading.text = GetDailyHeadingText(firstDate, lastDate, currentYear);
                            isThisWeekShown.Value = false;
                        }
                        break;
                    case ActivityGranularity.Weekly:
                        heading.text = GetWeeklyHeadingText(firstDate, lastDate, firstBar.WeekNumber, lastBar.WeekNumber, currentYear);
                        break;
                }
            }).AddTo(this);

        // Recomputed whenever the granularity or the current-week flag changes; an empty text
        // hides the subheading.
        Observable
            .CombineLatest(ProfileActivityView.Granularity, isThisWeekShown,
                GetSubheadingText)
            .Subscribe(text =>
            {
                subheading.text = text;
                subheading.gameObject.SetActive(!string.IsNullOrEmpty(text));
            })
            .AddTo(this);

        // Activating the pulling action.
        if (ProfileActivityRepository.HasMoreActivityHistory)
            pullingHandle = frugalScrollRect.ObservePulling(10, FrugalScrollRect.PullDirection.Left).Subscribe(
                OnScrollRectPulling
            );

        // Manage loading UI in the menu for the pulling action.
        isLoading.Subscribe(loading => {
            // The modal's raycast blocking is set to the opposite of loading, and the shadow and
            // spinner fade over 0.5 s. The previous shadow tween is killed first so that a quick
            // toggle does not leave two fades running against each other.
            modal.blocksRaycasts = !loading;
            if (modalTween != null)
                modalTween.Kill();
            modalTween = shadow.DOFade(loading ? 0.85f : 0, 0.5f);
            loadingIndicator.DOFade(loading ? 1 : 0, 0.5f).OnComplete(() => 
                loadingIndicator.gameObject.SetActive(loading)
            );
            loadingIndicator.gameObject.SetActive(loading);
        }).AddTo(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Disposed here because it is not tied to the component through AddTo.
        Disposable.SafeDispose(ref pullingHandle);
    }

    private static string GetDailyHeadingText(DateTime firstDate, DateTime lastDate, int currentYear)
    {
        // Years appear only when either end lies outside the current year: once after the range if
        // both ends share a year, otherwise after each date.
        if (currentYear != firstDate.Year || currentYear != lastDate.Year)
        {
            if (firstDate.Year == lastDate.Year)
                return string.Format("<b>{0}</b> – <b>{1}</b> of {2}",
                    firstDate.ToString(DayDateFormat), lastDate.ToString(DayDateFormat),
                    lastDate.Year);
            else
                return string.Format("<b>{0}</b> of {1} – <b>{2}</b> of {3}",
                    firstDate.ToString(DayDateFormat), firstDate.Year,
                    lastDate.ToString(DayDateFormat), lastDate.Year);
        }
        return string.Format("<b>{0}</b> – <b>{1}</b>",
            firstDate.ToString(DayDateFormat),
            lastDate.ToString(DayDateFormat));
    }

    private static string GetWeeklyHeadingText(DateTime firstDate, DateTime lastDate, int firstWeek, int lastWeek, int currentYear)
    {
        if (currentYear != firstDate.Year || currentYear != lastDate.Year)
        {
            // In the same-year case argument {1} is skipped, so the shared year appears once,
            // after the last week.
            if (firstDate.Year == lastDate.Year)
                return string.Format("Weeks <b>{0}</b> – <b>{2}</b> of {3}",
                    firstWeek, firstDate.Year,
                    lastWeek, lastDate.Year);
            else
                return string.Format("Weeks <b>{0}</b> of {1} – <b>{2}</b> of {3}",
                    firstWeek, firstDate.Year,
                    lastWeek, lastDate.Year);
        }
        return string.Format("Weeks <b>{0}</b> – <b>{1}</b>", firstWeek, lastWeek);
    }

    private string GetSubheadingText(ActivityGranularity granularity, bool isThisWeekShown)
    {
        switch (granularity)
        {
            case ActivityGranularity.Daily:
                if (!isThisWeekShown)
                    return string.Empty;
                int activeDaysThisWeek = activity.ActiveDayCountThisWeek.Value;
                // Above the target only the green count is shown. At or below it, the count is
                // shown against the target, in green when at least one day is active and in plain
                // bold at zero.
                return activeDaysThisWeek > ActivityData.ActiveDaysTarget
                    ? string.Format("{0} active days",
                        string.Format(ActivityBarData.GreenBoldTextFormat, activeDaysThisWeek))
                    : string.Format("{0} / {1} active days",
                        string.Format(activeDaysThisWeek > 0 ? ActivityBarData.GreenBoldTextFormat : ActivityBarData.BoldTextFormat, activeDaysThisWeek),
                        ActivityData.ActiveDaysTarget);
            case ActivityGranularity.Weekly:
                return string.Format("All-time active weeks: <b>{0}</b>",
                    activity.ActiveWeeksTotal);
        }
        return string.Empty;
    }

    private void Plot(ActivityData.ActivityHistory history)
    {
        // Older history is labelled with the current granularity and prepended. The combined data
        // is then replotted with the scroll position kept, so the view does not jump.
        PrependData(ProfileActivityView.Granularity.Value == ActivityGranularity.Daily
            ? ActivityGraphExtensions.WithDayLabels(ActivityGraphExtensions.ToDailyActivities(history.WeeklyActivity))
            : ActivityGraphExtensions.WithWeekLabels(history.WeeklyActivity));
        shouldScrollingPositionStay = true;
        Plot(data, true);
    }

    private void OnScrollRectPulling(FrugalScrollRect.PullingInfo pull)
    {
        // Pulls are ignored while a request is running, so one pull fetches at most one page.
        if (isLoading.Value)
            return;
        // Progress is the pull relative to the threshold: a magnitude of 67.5 fills the indicator
        // halfway at half opacity, and 135 or more starts a fetch.
        float a = pull.Magnitude / PullMagnitudeForFetching;
        if (a >= 1)
        {
            isLoading.Value = true;
            // Each page is delivered to Plot. An error only clears the loading flag; completion
            // also drops the pull subscription once the repository reports no more history.
            ProfileActivityRepository.GetHistoryActivity(16).Subscribe(Plot, error =>
                isLoading.Value = false,
                () =>
                {
                    isLoading.Value = false;
                    if (!ProfileActivityRepository.HasMoreActivityHistory)
                        Disposable.SafeDispose(ref pullingHandle);
                }).AddTo(this);
            // The pull indicator fades out because the loading shade now shows progress.
            pullingIndicator.DOFade(0, 0.4f);
        } else
        {
            pullingMagnitudeIndicator.fillAmount = a;
            pullingIndicator.alpha = a;
        }
    }
}
