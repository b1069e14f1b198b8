/*
 * Tallies per-note results (perfect, correct, late, wrong) and tracks a streak of consecutive
 * Perfect results. Each change is pushed to bar graphs, an accuracy circle and the streak texts.
 * AddValue records one note as it is judged. UpdateValues loads stored totals in one go and makes
 * the panel visible. Accuracy counts perfect, correct and late notes as hits, divided by a total
 * that also includes WrongCount.
 */
using UnityEngine;
using UnityEngine.UI;

public class FindNoteStatistics : MonoBehaviour
{
	/// <summary>
	/// A late note also adds this many misses to WrongCount. A single Late result on its own gives
	/// LateCount 1, WrongCount 3, TotalCount 4 and Accuracy 0.25.
	/// </summary>
	private const int LatePenalty = 3;
    private const int CountUntilShowCurrentStreak = 1;
    private const int CountUntilShowAllStats = 3;

    public MinigamesBarGraph PerfectBar;
    public MinigamesBarGraph CorrectBar;
    public MinigamesBarGraph LateBar;
	public Text CurrentStreakText;
	public Text MaxStreakText;
    public MinigamesProgressCircleBar AccuracyBar;
    public CanvasGroup StatisticsGroup;

	public enum NoteResult
	{
		Invalid=-1,
		Perfect=0,
		Correct=1,
		Wrong=2,
		Late=3
	}


	public int TotalCount
    {
        get
        {
            return (CorrectCount + LateCount + PerfectCount + WrongCount);
        }
    }

    public float Accuracy
    {
        get
        {
            // With no results yet, this returns 0 instead of dividing by zero.
            if(TotalCount > 0)
            {
                return (float)(PerfectCount + CorrectCount + LateCount) / (float)TotalCount;
            }
            else
            {
                return 0;
            }
        }
    }

    public int PerfectCount { get; private set; }
    public int CorrectCount { get; private set; }
	public int LateCount { get; private set;}
	public int WrongCount { get; private set; }
	public int MaxStreak { get; private set; }
	public int CurrentStreak {get; private set;}

	public void Awake()
	{
		CorrectCount = 0;
        LateCount = 0;
        PerfectCount = 0;
        MaxStreak = 0;
        CurrentStreak = 0;
		// The statistics panel starts invisible until ShowStats or UpdateValues reveals it.
		this.StatisticsGroup.alpha = 0;
	}

	public void AddValue(NoteResult r)
	{
		switch (r)
		{
			case NoteResult.Perfect:
				PerfectCount++;
                // Only Perfect extends the streak; every other result breaks it.
                IncreaseStreak();
				break;
			case NoteResult.Correct:
				CorrectCount++;
                ResetStreak();
				break;
			case NoteResult.Late:
				WrongCount += LatePenalty;
				LateCount++;
                ResetStreak();
				break;
			case NoteResult.Wrong:
				WrongCount++;
                ResetStreak();
				break;
		}
        UpdateBars();
        UpdateAccuracy();
	}

	public void UpdateValues(int maxStreak, int perfectCount, int correctCount, int lateCount, int wrongCount)
	{
		MaxStreak = maxStreak;
		// The current streak is set to the stored maximum so the streak text shows the best run.
		// forceShow below displays it even when that is 0.
		CurrentStreak = maxStreak;
		PerfectCount = perfectCount;
		CorrectCount = correctCount;
		LateCount = lateCount;
		WrongCount = wrongCount;

		ShowStats(true);
		UpdateStreak(true);

		UpdateBars();
        UpdateAccuracy();
	}

	public void ShowStats(bool f)
	{
		this.StatisticsGroup.alpha = f ? 1 : 0;
	}

    private void UpdateBars()
    {
        // Each bar is its count's share of TotalCount. Wrong results have no bar, but they still
        // enlarge the denominator.
        CorrectBar.SetBarValue(TotalCount == 0 ? 0 : (float)CorrectCount / (float)TotalCount, true);
        LateBar.SetBarValue(TotalCount == 0 ? 0 : (float)LateCount / (float)TotalCount, true);
        PerfectBar.SetBarValue(TotalCount == 0 ? 0 : (float)PerfectCount / (float)TotalCount, true);
    }

    private void UpdateAccuracy()
    {
        AccuracyBar.SetValue(Accuracy);
    }

    private void IncreaseStreak()
    {
        ++CurrentStreak;
        if(CurrentStreak > MaxStreak)
        {
            MaxStreak = CurrentStreak;
        }
        UpdateStreak();
    }

    private void UpdateStreak(bool forceShow = false)
    {
        CurrentStreakText.text = CurrentStreak.ToString();
        MaxStreakText.text = MaxStreak.ToString();
        // With the threshold at 1, the current-streak text appears after the first Perfect.
        CurrentStreakText.gameObject.SetActive(CurrentStreak >= CountUntilShowCurrentStreak || forceShow);
    }

    public void ResetStreak()
    {
        // When a streak breaks, the max-streak text is revealed once any streak has been reached,
        // and the current-streak text is hidden.
        MaxStreakText.gameObject.SetActive(MaxStreak >= CountUntilShowCurrentStreak);
        CurrentStreakText.gameObject.SetActive(false);
        CurrentStreak = 0;
    }
}
