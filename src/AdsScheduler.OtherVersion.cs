using UnityEngine;

/// Represents game ad appearance times.
public class AdsScheduler
{
	public float[] AdAppearanceTimes { get; private set; }

	public int CurrentAdIndex { get; private set; }

	public float SecondsUntilNextAdd { get; private set; }

	public float LessonDurationSeconds { get; private set; }

	public float AdAppearanceIntervalAfterLessonHasEnded { get; private set; }

	/// AdAppearanceTimes is an array of durations in seconds. Pass the durations by level order, e.g. first duration will be an indicator on how many seconds to wait until the first ad will appear. Second duration is the amount of seconds to wait after first ad has appeared and second ad has been displayed. Etc.
	/// AdAppearanceIntervalAfterLessonHasEnded is the amount of seconds to wait between ads after the last duration has appeared.
	public AdsScheduler(float[] AdAppearanceTimes, float AdAppearanceIntervalAfterLessonHasEnded)
	{
		this.AdAppearanceTimes = AdAppearanceTimes;
		CalculateLessonDurationSeconds();
		this.AdAppearanceIntervalAfterLessonHasEnded = AdAppearanceIntervalAfterLessonHasEnded;
		CurrentAdIndex = -1;
		SetCurrentAdId(0);
	}

	public override string ToString()
	{
		return string.Format("AdsScheduler current ad id {0}, seconds until next ad: {1}, lesson duration seconds {2}", CurrentAdIndex, SecondsUntilNextAdd, LessonDurationSeconds);
	}

	private void CalculateLessonDurationSeconds()
	{
		float num = 0f;
		for (int i = 0; i < AdAppearanceTimes.Length; i++)
		{
			num += AdAppearanceTimes[i];
		}
		LessonDurationSeconds = num;
	}

	public void SetCurrentAdId(int CurrentAdId)
	{
		if (CurrentAdId != this.CurrentAdIndex)
		{
			this.CurrentAdIndex = CurrentAdId;
			if (CurrentAdId < AdAppearanceTimes.Length)
			{
				SecondsUntilNextAdd = AdAppearanceTimes[this.CurrentAdIndex];
			}
			else
			{
				SecondsUntilNextAdd = AdAppearanceIntervalAfterLessonHasEnded;
			}
		}
	}

	public void DecrementSecondsTimer(float AmountOfSecondsLessonHasBeenPlayed)
	{
		SecondsUntilNextAdd = Mathf.Max(SecondsUntilNextAdd - AmountOfSecondsLessonHasBeenPlayed, 0f);
	}

	/// Returns total amount of ad seconds between 0 and last ad appearance
	public float CalculateTotalAdSecondsLeft()
	{
		if (CurrentAdIsLastIndex())
		{
			return 0f;
		}

		float num = SecondsUntilNextAdd;
		for (int i = CurrentAdIndex + 1; i < AdAppearanceTimes.Length; i++)
		{
			num += AdAppearanceTimes[i];
		}
		return num;
	}

	/// How many seconds the student has played lesson
	public float CalculateSecondsPlayed()
	{
		return LessonDurationSeconds - CalculateTotalAdSecondsLeft();
	}


	public void GoToNextAdIndex()
	{
		SetCurrentAdId(CurrentAdIndex + 1);
	}

	public bool IsTimeToAdd()
	{
		return (double)SecondsUntilNextAdd <= 0.0;
	}

	public bool HasLessonEnded()
	{
		return IsTimeToAdd() && IsLastIndexInAdList() || CurrentAdIndex > AdAppearanceTimes.Length - 1;
	}

	public bool IsLastIndexInAdList()
	{
		return CurrentAdIndex == AdAppearanceTimes.Length - 1;
	}

	public bool CurrentAdIsLastIndex()
	{
		return CurrentAdIndex > AdAppearanceTimes.Length - 1;
	}
}
