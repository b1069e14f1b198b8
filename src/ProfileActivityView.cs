/*
 * Hosts the profile activity screen. It holds the static reactive selection state shared with the
 * stats view, and a static Instance that is set in Awake and cleared in OnDestroy. Initialize
 * requests the current week's activity. On success it reveals and initializes the stats and goal
 * sub-views, which Awake hides, and re-initializes the goal view whenever the goal changes; on
 * error it shows the error object. Because the selection properties are static, their values
 * outlive any single instance of this view.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProfileActivityView : MonoBehaviour
{
    /// <summary>
    /// Subscription to the pending activity request; disposing it stops its callbacks, so a late
    /// result cannot reach a replaced or destroyed view.
    /// </summary>
    private IDisposable requestHandle;

    [SerializeField]
    private ProfileActivityStatsView statsView;

    [SerializeField]
    private ProfileActivityGoalView goalView;

    [SerializeField]
    private GameObject errorMessage;

    [Header("Icons")]
    [SerializeField]
    private Sprite starIcon;

    [SerializeField]
    private Sprite timeIcon;

    [SerializeField]
    private Sprite notesIcon;

    /// <summary>
    /// Static, so every view instance and the stats view's selectors share one selection; before
    /// any assignment it holds the enum's default value.
    /// </summary>
    public static readonly ReactiveProperty<ActivityType> ActivityType = new ReactiveProperty<ActivityType>();

    public static readonly ReactiveProperty<ActivityGranularity> Granularity = new ReactiveProperty<ActivityGranularity>();

    public static ProfileActivityView Instance { get; private set; }

    public void Initialize(string source)
    {
        // Calling Initialize again cancels any earlier request before starting a new one.
        Disposable.SafeDispose(ref requestHandle);
        requestHandle =
            ProfileActivityRepository.GetCurrentWeekActivity()
                .Subscribe(
                    activity =>
                    {
                        statsView.gameObject.SetActive(true);
                        goalView.gameObject.SetActive(true);

                        statsView.Initialize(activity);
                        // This subscription is tied to this component's lifetime, and each
                        // successful Initialize adds another one.
                        activity.GoalActivity.HasChanged.Subscribe(goal => goalView.Initialize(goal, activity.ActivityGoalIndex)).AddTo(this);

                        ProfileActivityGoalHelper.TrackGoalAccessed(activity.GoalActivity, source);
                    },
                    error => errorMessage.SetActive(true));
    }

    public Sprite GetActivityIcon()
    {
        return GetActivityIcon(ActivityType.Value);
    }

    public Sprite GetActivityIcon(ActivityType activityType)
    {
        // Notes and Chords share the notes icon; any other value throws ArgumentException.
        switch (activityType)
        {
            case global::ActivityType.Stars:
                return starIcon;
            case global::ActivityType.Time:
                return timeIcon;
            case global::ActivityType.Notes:
            case global::ActivityType.Chords:
                return notesIcon;
            default:
                throw new ArgumentException(string.Format("[ProfileActivityView] There's no icon defined for the activity type '{0}'.", activityType));
        }
    }

    protected void Awake()
    {
        // Both sub-views stay hidden until activity data arrives, so an error leaves only the
        // error message visible.
        Instance = this;

        statsView.gameObject.SetActive(false);
        goalView.gameObject.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
        Disposable.SafeDispose(ref requestHandle);

        Instance = null;
    }
}
