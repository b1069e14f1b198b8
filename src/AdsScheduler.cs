/*
 * Tracks a countdown through a fixed list of ad intervals. The caller lowers it with elapsed time,
 * checks TimeForCurrentAd or ShowCurrentAd, then calls MoveToNextAd to load the next interval.
 * Past the last listed interval, each later step uses the single after-lesson interval.
 * LessonDurationSeconds is the sum of the listed intervals and anchors the elapsed and remaining
 * time calculations.
 */
using UnityEngine;

public class AdsScheduler
{
	public AdsScheduler (float[] AdAppearanceTimes, float AdAppearanceIntervalAfterLessonHasEnded)
	{
		this.AdAppearanceTimes = AdAppearanceTimes;
		CalculateLessonDurationAverageExpeditedLessonDuration ();
		this.AdAppearanceIntervalAfterLessonHasEnded = AdAppearanceIntervalAfterLessonHasEnded;
		// -1 differs from 0, so the call below never returns early and always loads index 0's
		// countdown.
		CurrentAdIndex = INITIAL_AD_INDEX;
		SetCurrentAdForAppearance (DEFAULT_AD_INDEX_AFTER_APPEARANCE);
	}

	public float[] AdAppearanceTimes {
		get;
		private set;
	}

	public int CurrentAdIndex {
		get;
		private set;
	}

	public float SecondsUntilNextAdd {
		get;
		private set;
	}

	public float LessonDurationSeconds {
		get;
		private set;
	}

	public float AdAppearanceIntervalAfterLessonHasEnded {
		get;
		private set;
	}

	public override string ToString ()
	{
		return string.Format ("AdsScheduler current ad id {0}, seconds until next ad: {1}, lesson duration seconds {2}",
			CurrentAdIndex, SecondsUntilNextAdd, LessonDurationSeconds);
	}

	private void CalculateLessonDurationAverageExpeditedLessonDuration ()
	{
		float lessonDurationSeconds = 0f;
		for (int AdCurrentIndex = 0; AdCurrentIndex < AdAppearanceTimes.Length; AdCurrentIndex++) {
			lessonDurationSeconds += AdAppearanceTimes [AdCurrentIndex];
		}
		LessonDurationSeconds = lessonDurationSeconds;
	}

	public void SetCurrentAdForAppearance (int Index)
	{
		// Setting the same index again leaves the running countdown untouched.
		if (Index != CurrentAdIndex) {
			CurrentAdIndex = Index;
			if (Index < AdAppearanceTimes.Length) {
				SecondsUntilNextAdd = AdAppearanceTimes [CurrentAdIndex];
			} else {
				SecondsUntilNextAdd = AdAppearanceIntervalAfterLessonHasEnded;
			}
		}
	}

	public void ReduceSecondsToNextAd (float secondsPassed)
	{
		SecondsUntilNextAdd = Mathf.Max (SecondsUntilNextAdd - secondsPassed, 0f);
	}

	public float CalculateTimeRemainingUntilEndOfAds ()
	{
		if (HasReachedEndOfAds ()) {
			return 0f;
		}

		// Example: times {30, 60, 90} at index 1 with 20 s left gives 20 + 90 = 110.
		float timeUntilAdsShouldEnd = SecondsUntilNextAdd;

		for (int AdIndex = CurrentAdIndex + 1; AdIndex < AdAppearanceTimes.Length; AdIndex++) {
			timeUntilAdsShouldEnd += AdAppearanceTimes [AdIndex];
		}

		return timeUntilAdsShouldEnd;
	}

	public float CalculateAdTime ()
	{
		// With that example, 180 - 110 = 70 seconds into the listed schedule.
		return LessonDurationSeconds - CalculateTimeRemainingUntilEndOfAds ();
	}

	public void MoveToNextAd ()
	{
		SetCurrentAdForAppearance (CurrentAdIndex + 1);
	}

	public bool TimeForCurrentAd ()
	{
		return SecondsUntilNextAdd <= 0;
	}

	public bool ShowCurrentAd ()
	{
		// True when the last listed ad is due, or at any index past the end whatever the
		// countdown.
		return (TimeForCurrentAd () && IsLastAd ()) || CurrentAdIndex > AdAppearanceTimes.Length - 1;
	}

	public bool IsLastAd ()
	{
		return CurrentAdIndex == AdAppearanceTimes.Length - 1;
	}

	public bool HasReachedEndOfAds ()
	{
		return CurrentAdIndex > AdAppearanceTimes.Length - 1;
	}

	private const int INITIAL_AD_INDEX = -1;
	private const int DEFAULT_AD_INDEX_AFTER_APPEARANCE = 0;
}
