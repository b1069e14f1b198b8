/*
 * Shows a weekly goal as today's card: a heading, the best value scaled and followed by its unit
 * suffix, an active-day badge, and a dial that also acts as a button opening a goal catalog.
 * Initialize must run first; it creates the dial once, then rebuilds the catalog around the dial's
 * button. Until a saved flag records that the catalog was accessed, a tooltip points at the dial,
 * and it is cleared and the flag set the first time the catalog closes.
 */
using static ActivityData;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class ProfileActivityGoalView : MonoBehaviour
{
	public ProfileActivityGoalView() { }

	[SerializeField]
	private Text heading;

	[SerializeField]
	private Text bestLabel;

	[SerializeField]
	private GameObject activeDayBadge;

	[SerializeField]
	private ProfileActivityGoalDial dialPrefab;

	private WeeklyGoal goalActivity;

	private Dictionary<ActivityType, BaseGoalActivity> goalIndex;

	private ProfileActivityGoalDial dialInstance;

	private ProfileActivityGoalCatalog catalog;

	private YUIAnnotation onboardingAnnotation;

	public void Initialize(WeeklyGoal hunk, Dictionary<ActivityType, BaseGoalActivity> activities)
	{
		goalActivity = hunk;
		goalIndex = activities;
		heading.text = "Today";
		bestLabel.text = string.Format(
			"Best: <b>{0}</b>",
			ActivityDataExtensions.ScaleActivity(hunk.Type, hunk.Best) + ActivityDataExtensions.GetUnitSuffix(hunk.Type));
		activeDayBadge.SetActive(hunk.ActivityHunk.IsActive);
		InitializeDial();
		InitializeCatalog();

		if (!PrivarenSettings.WasDailyGoalCatalogAccessed)
		{
			Onboard();
		}
	}

	private void InitializeDial()
	{
		// The dial is created once and reused when Initialize runs again.
		if (dialInstance == null)
		{
			dialInstance =
				InstantiateExtensions.InstantiateAndPrepare(transform as RectTransform, dialPrefab, false, null);
		}

		dialInstance.Initialize(goalActivity, null, true, true);
	}

	private void InitializeCatalog()
	{
		// Disposes the previous catalog so a repeated Initialize leaves only one catalog attached.
		Disposable.SafeDispose(ref catalog);
		// Reuses an existing button so a repeated Initialize never adds a second one.
		var modalSource = dialInstance.gameObject.GetComponent<YUIButton>() ??
			dialInstance.gameObject.AddComponent<YUIButton>();
		modalSource.Customize(true, true, false);
		catalog = new ProfileActivityGoalCatalog(
			goalIndex, Tuple.Create(goalActivity.Type, goalActivity.Target.Key), modalSource);
	}

	private void Onboard()
	{
		// Keeps a repeated Initialize from stacking a second tooltip before the catalog closes.
		if (onboardingAnnotation != null)
		{
			return;
		}

		onboardingAnnotation = YUIAnnotationExtensions.Annotate(
			(RectTransform)dialInstance.transform,
			string.Format(
				"<b>NEW!</b> {0} the dial to customize your activity goal.",
				PlatformDefines.Standalone ? "Click on" : "Tap"),
			YUIFloatingBoxAnchor.Side.Top,
			0f,
			TooltipOptions.ShowOnStart | TooltipOptions.PlayPointingAnimation,
			null);
		// Take(1) runs the handler once, and AddTo ties the subscription to this view's lifetime.
		catalog.Closing.Take(1).Subscribe(_ => {
			PrivarenSettings.WasDailyGoalCatalogAccessed = true;
			Disposable.SafeDispose(ref onboardingAnnotation);
		}).AddTo(this);
	}

	private void OnDestroy()
	{
		// Releases the catalog and any tooltip still showing.
		Disposable.SafeDispose(ref catalog);
		Disposable.SafeDispose(ref onboardingAnnotation);
	}
}
