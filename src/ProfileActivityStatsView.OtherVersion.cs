/*
 * Drives the activity chart from two sliding selectors, one for time granularity and one for
 * activity type, whose choices are written into shared static properties on ProfileActivityView.
 * The activity selector, its listener and the subheading hint are only set up when the active
 * license has active weeks; otherwise that selector is hidden. The chart is replotted whenever
 * either shared property changes, and the subscription ends with this component.
 */
using System;
using Evaluation;
using UniRx;
using UnityEngine;
using UnityEngine.UI;


public class ProfileActivityStatsView : MonoBehaviour
{
    [SerializeField] Text subheading;
    [SerializeField] ProfileActivityGraph graph;

    [SerializeField] GenericSlidingSelector activitySelector;
    [SerializeField] GenericSlidingSelector granularitySelector;


    public void Initialize(ActivityResponse data)
    {
        // The selector starts at the stored granularity, so a reopened page shows the last choice.
        granularitySelector.Initialize((int)ProfileActivityView.Granularity.Value);
        granularitySelector.SelectedIndex.Subscribe(index =>
        {
            ProfileActivityView.Granularity.Value = (ActivityResponse.Granularity)index;
        });

        if (LicenseManager.Active.ActiveWeeks)
        {
            activitySelector.Initialize((int)ProfileActivityView.ActivityType.Value);
            activitySelector.SelectedIndex.Subscribe(index =>
            {
                ProfileActivityView.ActivityType.Value = (ActivityResponse.Activity)index;
            });

            // The hint text embeds the weekly active-days target, and the notification-count test
            // is passed to the hint call.
            subheading.rectTransform.Hint(
                $"Play min. <b>{ActivityResponse.ActiveDaysTarget}</b> days / week\nfor the best learning results.",
                Direction.Bottom, TopMenuPage<ProfileActivityMenuPage>.NotificationHandler.NotificationCount > 0,
                true);
        }

        activitySelector.gameObject.SetActive(LicenseManager.Active.ActiveWeeks);
 
        // CombineLatest fires once both properties have a value and again on every change to
        // either; errors are ignored.
        ProfileActivityView.Granularity
            .CombineLatest(ProfileActivityView.ActivityType, (granularity, activity) =>
                new {Granularity = granularity, Activity = activity})
            .Subscribe(x => { graph.Plot(data, x.Granularity); }, e => { })
            .AddTo(this);
    }
}
