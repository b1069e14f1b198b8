/*
 * Draws a scrollable bar graph of activity, one bar per day or per week. The public Plot builds
 * bars from all weeks and keeps the scroll position only if the granularity is unchanged.
 * Initialize sets up the subscriptions. Scrolling rewrites the heading from the first and last
 * visible units and raises a flag at the newest unit, which drives the subheading together with
 * the granularity. A long leftward pull fetches older history, which is prepended and re-plotted.
 * The shared isLoading flag drives the shadow and spinner and blocks further pulls until the fetch
 * ends.
 */
#region Using Directives

using System;

using DG.Tweening;

using UniRx;

using UnityEngine;
using UnityEngine.UI;

#endregion

public class ProfileActivityGraph : ScrollableBarGraph<ProfileActivityGraphBar, BarGraphScaleMark>
{

#region Private Constants
	// The raw magnitude needed to initiate the request for an additional week of data.
	private const float PullMagnitudeForFetching = 135.0f;
	private const string DayDateFormat = "MMM d";

#endregion

#region Private variables

	[SerializeField] private Text subheading;
	[SerializeField] private Image shadow;
	[SerializeField] private CanvasGroup modal;
	[SerializeField] private CanvasGroup loadingIndicator;
	[SerializeField] private CanvasGroup pullingIndicator;
	[SerializeField] private Image pullingMagnitudeIndicator;

	private ReactiveProperty<bool> isLoading = new BoolReactiveProperty();
	private ActivityGranularity? lastChosenGranularity;
	private Tween modalTween;
	private IDisposable pullingHandle;

#endregion
	
#region Public Methods

    public void Plot(ActivityData profile, ActivityGranularity granularity)
    {
        // Daily mode flattens the weeks into day units with day labels, and weekly mode labels the
        // week units directly.
        var chunks = granularity == ActivityGranularity.Daily
                                                                        ? profile.GetAllWeeks().ToDailyActivities().WithDayLabels()
                                                                        : profile.GetAllWeeks().WithWeekLabels();



		// Compared before lastChosenGranularity is overwritten, so a first plot or a switch
		// between daily and weekly does not keep the old scroll position.
		shouldScrollingPositionStay = lastChosenGranularity.HasValue && lastChosenGranularity.Value == granularity;
		lastChosenGranularity = granularity;

        Plot(chunks);
    }

	protected override void Initialize(bool isRebuilding)
	{
		// Set before base.Initialize runs so the graph starts scrolled to the newest end.
		startNormalizedPosition = 1.0f;
		pullingIndicator.alpha = 0.0f;
		shadow.SetAlpha(0.0f);
		base.Initialize(isRebuilding);

		var todayYear = ActivityData.CurrentDate.Year;

		// Starts true in daily mode so the subheading appears before any scroll event. It is true
		// only while the newest unit is visible.
		var twoWeeksIntoTheFuture = new BoolReactiveProperty(ProfileActivityView.Granularity.Value == ActivityGranularity.Daily);
		frugalScrollRect.OnIndexingChanged.Subscribe(index => {
			// Any nonzero first index is shifted by one, so the heading starts from the first
			// fully visible unit.
			int viewIndexOffset = index + (index != 0 ? 1 : 0);
			var topIndex = Mathf.Clamp(viewIndexOffset + frugalScrollRect.MaxFullUnitsInViewport, 0, data.Length - 1);
			// With 20 units and 7 per view, index 0 gives topIndex 7, trimmed to 6, so units 0 to
			// 6 are named. Index 13 gives offset 14, clamps to 19, is not trimmed and reaches the
			// last unit.
			var limit = topIndex < data.Length - 1 && topIndex > 0 ? 1 : 0;
			topIndex -= limit;

			var topUnit = (WeekDayData) data[viewIndexOffset];
			var bottomUnit = (WeekDayData) data[topIndex];

			var topDate = topUnit.Date;
			var bottomDate = bottomUnit.Date;

			switch (ProfileActivityView.Granularity.Value)
			{
				case ActivityGranularity.Daily:
					// Reaching the last unit means the current week is in view, so a fixed heading
					// replaces the date range.
					if (topIndex >= data.Length - 1)
					{
						heading.text = "This week";
						twoWeeksIntoTheFuture.Value = true;
					}
					else
					{
						heading.text = GetDailyHeadingText(topDate, bottomDate, todayYear);
						twoWeeksIntoTheFuture.Value = false;
					}
					break;
				case ActivityGranularity.Weekly:
					heading.text = GetWeeklyHeadingText(topDate, bottomDate, topUnit.WeekNumber, bottomUnit.WeekNumber, todayYear);
					break;
				default:
					break;
			}
		}).AddTo(this);


		// When the statistic is off, the subheading stays hidden. Otherwise CombineLatest
		// recomputes the text whenever either input changes, and empty text hides it.
		if (StatisticsManager.PlayingStatistics.ActiveWeeks)
		{
			ProfileActivityView.Granularity.CombineLatest(twoWeeksIntoTheFuture, GetSubheadingText).Subscribe(delegate(string newSubheadingText)
			{
				subheading.text = newSubheadingText;
				subheading.gameObject.SetActive(!string.IsNullOrEmpty(newSubheadingText));
			}).AddTo(this);
		}
		else
		{
			subheading.gameObject.SetActive(false);
		}

	    // Pulling is watched only while older history exists. The handle is kept so it can be
	    // disposed early once history runs out.
	    if (ActivityData.HasMoreHistory)
	    {
			pullingHandle = frugalScrollRect.ObservePulling(10.0f, FrugalScrollRect.PullDirection.Left).Subscribe(OnScrollRectPulling);
		}

		isLoading.Subscribe(isVisible =>
		{
			// Raycast blocking on the modal is switched off while loading and restored afterwards.
			modal.blocksRaycasts = !isVisible;

			if (modalTween != null)
			{
				// The running shadow fade is killed first so a quick show and hide cannot leave
				// two fades fighting.
				modalTween.Kill();
			}
			modalTween = shadow.DOFade(isVisible ? 0.85f : 0.0f, 0.5f);
			loadingIndicator.DOFade(isVisible ? 1.0f : 0.0f, 0.5f).OnComplete(() => loadingIndicator.gameObject.SetActive(isVisible));
			loadingIndicator.gameObject.SetActive(isVisible);
		}).AddTo(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The pulling subscription is not tied to the component with AddTo, so it is released
		// here.
		Disposable.SafeDispose(ref pullingHandle);
	}

#endregion

#region Private Methods

	/// <summary>
	/// Dates in the current year show no year. If both dates share another year, that year follows
	/// once. If they fall in different years, each date carries its own year.
	/// </summary>
	private static string GetDailyHeadingText(DateTime topDate, DateTime bottomDate, int todayYear)
	{
		if (todayYear == topDate.Year && todayYear == bottomDate.Year)
		{
			return string.Format("<b>{0}</b> – <b>{1}</b>", topDate.ToString(DayDateFormat), bottomDate.ToString(DayDateFormat));
		}
		
		return topDate.Year == bottomDate.Year ? string.Format("<b>{0}</b> – <b>{1}</b> of {2}", topDate.ToString(DayDateFormat), bottomDate.ToString(DayDateFormat), bottomDate.Year)
			                                   : string.Format("<b>{0}</b> of {1} – <b>{2}</b> of {3}", topDate.ToString(DayDateFormat), topDate.Year, bottomDate.ToString(DayDateFormat), bottomDate.Year);
	}

	private static string GetWeeklyHeadingText(DateTime topDate, DateTime bottomDate, int topWeekNumber, int bottomWeekNumber, int todayYear)
	{
		if (todayYear == topDate.Year && todayYear == bottomDate.Year)
		{
			return string.Format("Weeks <b>{0}</b> – <b>{1}</b>", topWeekNumber, bottomWeekNumber);
		}
		
		// In the same-year format the {1} argument is skipped, so the year appears once at the
		// end.
		return string.Format(topDate.Year != bottomDate.Year ? "Weeks <b>{0}</b> of {1} – <b>{2}</b> of {3}" : "Weeks <b>{0}</b> – <b>{2}</b> of {3}", topWeekNumber, topDate.Year, bottomWeekNumber, bottomDate.Year);
	}

	/// <summary>
	/// Daily mode shows text only when the newest unit is visible. With a target of 3, a count of 2
	/// gives "2 / 3 active days" with the 2 in green, 0 gives a bold 0, and 4 gives "4 active days"
	/// in green.
	/// </summary>
	private static string GetSubheadingText(ActivityGranularity granularity, bool isUnitOneWeekInFuture)
	{
		switch (granularity)
		{
			case ActivityGranularity.Daily:
			{
				return isUnitOneWeekInFuture ? (ActivityData.ActiveDayCountThisWeek.Value > ActivityData.ActiveDaysTarget
																													   ? string.Format("{0} active days", string.Format(WeekDayData.GreenBoldTextFormat, ActivityData.ActiveDayCountThisWeek.Value))
																													   : string.Format("{0} / {1} active days", string.Format(ActivityData.ActiveDayCountThisWeek.Value > 0 ? WeekDayData.GreenBoldTextFormat : WeekDayData.BoldTextFormat, ActivityData.ActiveDayCountThisWeek.Value), ActivityData.ActiveDaysTarget))
											: string.Empty;

			}
			case ActivityGranularity.Weekly:
			{
				return string.Format("All-time active weeks: <b>{0}</b>", ActivityData.ActiveWeeksTotal);
			}
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Older units are added in front of the current data, converted for the current granularity,
	/// and the whole set is re-plotted with the scroll position kept.
	/// </summary>
	private void Plot(ActivityData.ActivityHistory profile)
	{
		PrependData(ProfileActivityView.Granularity.Value == ActivityGranularity.Daily ? profile.WeeklyActivity.ToDailyActivities().WithDayLabels() : profile.WeeklyActivity.WithWeekLabels());
		shouldScrollingPositionStay = true;
		Plot(data);
	}

	private void OnScrollRectPulling(FrugalScrollRect.PullingInfo pullData)
	{
		// Pulls are ignored during a fetch so one gesture cannot start several requests.
		if (isLoading.Value)
		{
			return;
		}

		var magnitude = pullData.Magnitude / PullMagnitudeForFetching;
		if (magnitude < 1.0f)
		{
			pullingMagnitudeIndicator.fillAmount = magnitude;
			pullingIndicator.alpha = magnitude;
		}
		else if (ActivityData.HasMoreHistory)
		{
			isLoading.Value = true;

			// The loading flag is cleared on either error or completion, so a failed fetch still
			// allows another pull.
			ProfileActivityRepository.GetHistoryActivity().Subscribe(Plot, error => isLoading.Value = false, () => isLoading.Value = false).AddTo(this);

			pullingIndicator.DOFade(0.0f, 0.4f);
		}
		else
		{
			// With no history left, the pull subscription is dropped so the indicator stops
			// reacting.
			Disposable.SafeDispose(ref pullingHandle);
		}
	}

#endregion
}
