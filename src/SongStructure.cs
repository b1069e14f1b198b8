using UnityEngine;

public struct Result
{
	private const float _accuracyStarThreshold = 0.9f; // the notes combined must have this accuracy to be awarded with a star

	/// <summary>
	/// With null or empty step stats the calculation exits early, leaving 1 star and 0 completion.
	/// </summary>
	public Result(StepStat[] stepStats) : this()
	{
		StepStats = stepStats;
		Stars = 1; // start out with 1 star, which is rewarded for making it through the entire song
		Completion = 0f;
		Accuracy = 0f;
		NumberOfCompletedSteps = 0;
		NumberOfPerfectSteps = 0;
		NumberOfGoodSteps = 0;
		NumberOfSkippedSteps = 0;
		CalculateResult();
	}

	public StepStat[] StepStats { get; private set; }
	public int NumberOfCompletedSteps { get; private set; }
	public int NumberOfPerfectSteps { get; private set; }
	public int NumberOfGoodSteps { get; private set; }
	public int NumberOfSkippedSteps { get; private set; }
	public int Stars { get; private set; }
	public float Completion { get; private set; }
	public float Accuracy { get; private set; }

	private void CalculateResult()
	{
		if (StepStats == null || StepStats.Length == 0)
		{
			return;
		}

		int numSteps = StepStats.Length;
		int numCompletedSteps = 0;
		int numPerfectSteps = 0;
		int numGoodSteps = 0;
		int numSkippedSteps = 0;
		float accuracySum = 0f;
		for (int i = 0; i < numSteps; i++)
		{
			StepStat stepStat = StepStats[i];
			if (stepStat.Completed)
			{
				// Only a full 1 counts as perfect; any lower completed step counts as good.
				if (stepStat.Accuracy >= 1f) { numPerfectSteps++; } 
				else { numGoodSteps++; }
				numCompletedSteps++;
				accuracySum += stepStat.Accuracy;
			} 
			else
			{
				numSkippedSteps++;
			}
		}
		NumberOfCompletedSteps = numCompletedSteps;
		NumberOfPerfectSteps = numPerfectSteps;
		NumberOfGoodSteps = numGoodSteps;
		NumberOfSkippedSteps = numSkippedSteps;
		// Only completed steps are averaged, so 1.0 and 0.5 plus one skipped step give 0.75.
		Accuracy = numCompletedSteps > 0 ? accuracySum / numCompletedSteps : 0f;

		// Stars here depend on whether every step was completed and on accuracy.
		if (numCompletedSteps < numSteps)
		{
			Completion = (float)numCompletedSteps / numSteps;
		}
		else
		{
			Stars = 3; // one for completing the song and the rest for completing each step
			Completion = 1f;    
		}
		if (Accuracy >= _accuracyStarThreshold)
		{
			Stars++; // one for achieving a certain accuracy
		}
	}
}

public struct StepStat
{
	/// <summary>
	/// A step counts as completed unless told otherwise.
	/// </summary>
	public StepStat(NoteStat[] noteStats, bool completed = true) : this()
	{
		NoteStats = noteStats;
		Completed = completed;
		Accuracy = 0f;
		CalculateStat();
	}

	public NoteStat[] NoteStats { get; private set; }
	public bool Completed { get; private set; }
	public float Accuracy { get; private set; }

	private void CalculateStat()
	{
		// Null or empty notes leave accuracy at 0.
		if (NoteStats == null || NoteStats.Length == 0)
		{
			return;
		}

		int numNotes = NoteStats.Length;
		float accuracySum = 0f;
		for (int i = 0; i < numNotes; i++)
		{
			NoteStat noteStat = NoteStats[i];
			float duration = noteStat.SuccessTime + noteStat.FailedTime;
			// Share of time on pitch: 1.5s success and 0.5s failed give 0.75. Both times at zero
			// give 0/0, which is NaN and spreads into the step and result accuracy.
			accuracySum += noteStat.SuccessTime / duration;
		}
		// Plain average per note, so short and long notes weigh the same.
		Accuracy = accuracySum / numNotes;
	}
}

public struct NoteStat
{
	public float SuccessTime;
	public float FailedTime;

	public NoteStat(float successTime, float failedTime)
	{
		SuccessTime = successTime;
		FailedTime = failedTime;
	}
}
