/*
 * Holds the profile activity area. Two static reactive properties keep the selected activity type
 * and granularity, shared with the stats view, which both writes and observes them. Initialize
 * reads the cached activity request and, when data arrives, shows and fills the stats view and the
 * daily-goal view with today's star count. A failed request shows the error message instead. Awake
 * hides both child views until data is loaded and publishes the instance, which OnDestroy clears
 * along with the pending request. The extension methods map activity types to display text for
 * labels and chart axes.
 */
using System;
using UniRx;
using UnityEngine;


public static class ActivityTypeExtensions
{
    /// <summary>
    /// Only Notes gets a custom label; every other value falls back to its enum name.
    /// </summary>
    public static string ToDisplayString(this ActivityResponse.Activity activityType)
    {
        switch (activityType)
        {
        case ActivityResponse.Activity.Notes:
            return "Notes & chords";
        default:
            return activityType.ToString();
        }
    }
    
    /// <summary>
    /// Differs from ToDisplayString only for Time, which reads "Minutes" here.
    /// </summary>
    public static string ToChartString(this ActivityResponse.Activity activityType)
    {
        switch (activityType)
        {
        case ActivityResponse.Activity.Time:
            return "Minutes";
        case ActivityResponse.Activity.Notes:
            return "Notes & chords";
        default:
            return activityType.ToString();
        }
    }
}


public class ProfileActivityView : MonoBehaviour
{
    /// <summary>
    /// Static, so the choice outlives any one view instance; it starts at the enum's default value.
    /// </summary>
    public static readonly ReactiveProperty<ActivityResponse.Activity> ActivityType =
        new ReactiveProperty<ActivityResponse.Activity>();

    public static readonly ReactiveProperty<ActivityResponse.Granularity> Granularity =
        new ReactiveProperty<ActivityResponse.Granularity>();

    IDisposable requestHandle;

    [SerializeField]
    ProfileActivityStatsView statsView;
    
    [SerializeField]
    DailyGoalActivityView dailyGoalView;

    [SerializeField]
    GameObject errorMessage;

	[SerializeField, Header("Icons")]
    Sprite starIcon, timeIcon, notesIcon;
    
    
    public static ProfileActivityView Instance { get; private set; }
    
    
    public void Initialize()
    {
        // Drops the previous subscription first, so a repeated Initialize can't let an older
        // request fill the views later.
        Disposable.SafeDispose(ref requestHandle);

        requestHandle = ActivityRequest.GetCached()
            .Subscribe(activity =>
            {
                statsView.gameObject.SetActive(true);
                dailyGoalView.gameObject.SetActive(true);

                statsView.Initialize(activity);

                // The daily-goal view gets today's value for the Stars activity, whatever activity
                // the selector shows.
                dailyGoalView.Initialize(activity.TodayActivity.Get(ActivityResponse.Activity.Stars));
            }, exception =>
            {
                errorMessage.SetActive(true);
            });
    }

    /// <summary>
    /// Uses the activity currently chosen in the shared property.
    /// </summary>
    public Sprite GetActivityIcon() => GetActivityIcon(ActivityType.Value);

    public Sprite GetActivityIcon(ActivityResponse.Activity activity)
    {
        switch (activity)
        {
        case ActivityResponse.Activity.Stars:
            return starIcon;
        case ActivityResponse.Activity.Time:
            return timeIcon;
        case ActivityResponse.Activity.Notes:
        // Notes and Chords share one icon.
        case ActivityResponse.Activity.Chords:
            return notesIcon;
        default:
            // Any activity without a mapped sprite throws rather than returning null.
            throw new ArgumentException($"[ProfileActivityView] There's no icon defined for the activity type '{activity}'.");
        }
    }

    protected void Awake()
    {
        // The child views stay hidden until Initialize receives data.
        Instance = this;
        
        statsView.gameObject.SetActive(false);
        dailyGoalView.gameObject.SetActive(false);
    }
    
    protected virtual void OnDestroy()
    {
        Disposable.SafeDispose(ref requestHandle);

        Instance = null;
    }
}
