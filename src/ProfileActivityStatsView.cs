/*
 * Sets up the activity stats panel. Two sliding selectors start from, and write back into, the
 * shared static reactive properties on ProfileActivityView. A combined subscription replots the
 * graph whenever granularity or activity type changes. Initialize also adds a handler to a static
 * goal-option event, and OnDestroy removes it, because the static event otherwise keeps a
 * reference to this view.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Facebook.Unity;

public class ProfileActivityStatsView : MonoBehaviour
{
    [SerializeField]
    private Text subheading;

    [SerializeField]
    private ProfileActivityGraph graph;

    [SerializeField]
    private GenericSlidingSelector activitySelector;

    [SerializeField]
    private GenericSlidingSelector granularitySelector;

    public void Initialize(ActivityData activity)
    {
        granularitySelector.Initialize((int)ProfileActivityView.Granularity.Value);
        // The selector index is cast straight to ActivityGranularity, so the selector's item order
        // must match the enum order.
        granularitySelector.SelectedIndex.Subscribe(index => ProfileActivityView.Granularity.Value = (ActivityGranularity)index);

        // Starts from the goal's activity type, not from the current value of
        // ProfileActivityView.ActivityType.
        activitySelector.Initialize((int)activity.GoalActivity.Type);
        activitySelector.SelectedIndex.Subscribe(index => ProfileActivityView.ActivityType.Value = (ActivityType)index);

        // The hint is shown at start only when the activity menu page has one or more pending
        // notifications.
        subheading.rectTransform.AnnotateOnHover(string.Format("Play min. <b>{0}</b> days / week\nfor the best learning results.", ActivityData.ActiveDaysTarget), YUIFloatingBoxAnchor.Side.Bottom, 0, TopMenuPage<ProfileActivityMenuPage>.NotificationHandler.NotificationCount > 0 ? TooltipOptions.ShowOnStart : TooltipOptions.None);

        // ReactiveProperty emits its current value on subscribe, so this plots once immediately. A
        // change of activity type also triggers a replot, although only granularity is passed to
        // Plot.
        Observable.CombineLatest(ProfileActivityView.Granularity, ProfileActivityView.ActivityType, (granularity, activityType) => new { Granularity = granularity, ActivityType = activityType })
        .Subscribe(selection =>
        {
            graph.Plot(activity, selection.Granularity);
        },
        error =>
        {
        }).AddTo(this);

        ProfileActivityGoalCatalogOptionView.OptionSelected += ProfileActivityGoalCatalogOptionView_OptionSelected;
    }

    private void OnDestroy()
    {
        ProfileActivityGoalCatalogOptionView.OptionSelected -= ProfileActivityGoalCatalogOptionView_OptionSelected;
    }

    private void ProfileActivityGoalCatalogOptionView_OptionSelected(int index, ActivityType activityType)
    {
        // The int cast relies on the activity selector's items following the ActivityType enum
        // order.
        activitySelector.Select((int)activityType, true);
    }
}
