/*
 * Keeps a rhythm-game score: each played event from AddScore adds points scaled by a multiplier
 * that climbs or drops as the Points counter overflows or underflows. The score state is split in
 * two. TotalScore persists until Reset, while PartScore, hit counts and timing-grade tallies are
 * cleared by ResetPart. Every public value changes only through private setters that raise a
 * matching change event. The static CorrectPlayed and WrongPlayed events are shared by all
 * instances.
 */
using System;
using System.Collections.Generic;

public class ScoreCalculator
{
	public const int InitialMultiplier = 3;

	public const int PointsPerMultiplier = 5;

	public const int MaxMultiplier = 5;

	private int points;

	private int multiplier;

	private XorredInt totalScore = new XorredInt(0);

	private XorredInt partScore = new XorredInt(0);

	/// <summary>
	/// Tally of timing grades seen on correctly timed events, keyed by grade; a grade has no entry
	/// until first counted.
	/// </summary>
	private Dictionary<GradeBitTimings, int> bitsHittingByTimings = new Dictionary<GradeBitTimings, int>();

	public static event EventHandler CorrectPlayed;

	public static event EventHandler WrongPlayed;

	public event EventHandler PointsChanged;

	public event EventHandler MultiplierChanged;

	public event EventHandler TotalScoreChanged;

	public event EventHandler PartScoreChanged;

	public int Points
	{
		get
		{
			return this.points;
		}
		private set
		{
			if (this.points != value)
			{
				// A rise is ignored at Multiplier 5 and a fall at Multiplier 0, so Multiplier
				// stays within 0..5. PointsChanged still fires in those cases.
				if (value <= this.points || this.Multiplier != 5)
				{
					if (value >= this.points || this.Multiplier != 0)
					{
						// Overflow rolls into the multiplier: with Multiplier 3 and points 5, a
						// step to 6 gives Multiplier 4 and points 1. With points 1, a step to 0
						// gives Multiplier 2 and points 5. The literal 5 matches
						// PointsPerMultiplier and MaxMultiplier.
						if (value > 5)
						{
							this.Multiplier++;
							this.points = 1;
						}
						else if (value <= 0)
						{
							this.Multiplier--;
							this.points = 5;
						}
						else
						{
							this.points = value;
						}
					}
				}
				if (this.PointsChanged != null)
				{
					this.PointsChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public int Multiplier
	{
		get
		{
			return this.multiplier;
		}
		private set
		{
			if (this.multiplier != value)
			{
				this.multiplier = value;
				if (this.MultiplierChanged != null)
				{
					this.MultiplierChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public int TotalScore
	{
		get
		{
			return this.totalScore.Value;
		}
		private set
		{
			if (this.totalScore.Value != value)
			{
				this.totalScore.Value = value;
				if (this.TotalScoreChanged != null)
				{
					this.TotalScoreChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public int PartScore
	{
		get
		{
			return this.partScore.Value;
		}
		private set
		{
			if (this.partScore.Value != value)
			{
				this.partScore.Value = value;
				if (this.PartScoreChanged != null)
				{
					this.PartScoreChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public int NotesHit { get; private set; }

	public int ChordsHit { get; private set; }

	public int EventCount { get; private set; }

	public ScoreCalculator()
	{
		this.Reset();
	}

	/// <summary>
	/// A right note is worth 100. Timing adds 50 for BitEarly or BitLate and 100 for Perfect, and
	/// other grades add nothing but are still tallied. The sum is scaled by the current Multiplier,
	/// so a right, Perfect hit at Multiplier 4 scores 800, and at Multiplier 0 it scores 0.
	/// </summary>
	public void AddScore(bool correctNote, bool correctTiming, GradeBitTimings bitGrade, bool isBitCheckEvent)
	{
		if (correctNote || correctTiming)
		{
			int hitScore = 0;
			if (correctNote)
			{
				// Bit-check events count as notes and all other correct events as chords.
				if (isBitCheckEvent)
				{
					this.NotesHit++;
				}
				else
				{
					this.ChordsHit++;
				}
				hitScore += 100;
			}
			if (correctTiming)
			{
				switch (bitGrade)
				{
				case GradeBitTimings.BitEarly:
				case GradeBitTimings.BitLate:
					hitScore += 50;
					break;
				case GradeBitTimings.Perfect:
					hitScore += 100;
					break;
				}
				this.IncreaseBitCount(bitGrade, 1);
			}
			hitScore *= this.Multiplier;
			this.PartScore += hitScore;
			this.TotalScore += hitScore;
			// A hit with only the timing right raises neither CorrectPlayed nor WrongPlayed.
			if (ScoreCalculator.CorrectPlayed != null && correctNote)
			{
				ScoreCalculator.CorrectPlayed(this, EventArgs.Empty);
			}
		}
		else if (ScoreCalculator.WrongPlayed != null)
		{
			ScoreCalculator.WrongPlayed(this, EventArgs.Empty);
		}
		// Points moves after the score is added, so a multiplier change affects only later events;
		// a timing-only hit leaves Points unchanged.
		if (correctNote)
		{
			this.Points++;
		}
		else if (!correctTiming)
		{
			this.Points--;
		}
		this.EventCount++;
	}

	/// <summary>
	/// Each reset assignment runs in its own try block, so an exception from a change-event handler
	/// is logged and the remaining resets still run.
	/// </summary>
	private void UseDefaultResetStrategy(Action strategy)
	{
		try
		{
			strategy();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogError("Error in ScoreCalclulator resetting: " + ex);
		}
	}

	public void Reset()
	{
		this.UseDefaultResetStrategy(delegate
		{
			this.TotalScore = 0;
		});
		this.UseDefaultResetStrategy(delegate
		{
			// Multiplier is set before Points because the Points setter refuses decreases while
			// Multiplier is 0.
			this.Multiplier = 3;
		});
		this.UseDefaultResetStrategy(delegate
		{
			this.Points = 1;
		});
		this.ResetPart();
	}

	/// <summary>
	/// Clears only per-part state; TotalScore, Multiplier and Points carry over.
	/// </summary>
	public void ResetPart()
	{
		this.UseDefaultResetStrategy(delegate
		{
			this.PartScore = 0;
		});
		this.NotesHit = 0;
		this.ChordsHit = 0;
		this.EventCount = 0;
		this.bitsHittingByTimings.Clear();
	}

	private void IncreaseBitCount(GradeBitTimings bitTiming, int amount)
	{
		if (!this.bitsHittingByTimings.ContainsKey(bitTiming))
		{
			this.bitsHittingByTimings.Add(bitTiming, 0);
		}
		this.bitsHittingByTimings[bitTiming] = this.bitsHittingByTimings[bitTiming] + amount;
	}

	public int[] GetBitTimingCounts()
	{
		int[] result = new int[]
		{
			this.GetBitCountByTiming(GradeBitTimings.Early),
			this.GetBitCountByTiming(GradeBitTimings.BitEarly),
			this.GetBitCountByTiming(GradeBitTimings.Perfect),
			this.GetBitCountByTiming(GradeBitTimings.BitLate),
			this.GetBitCountByTiming(GradeBitTimings.Late)
		};
		return result;
	}

	private int GetBitCountByTiming(GradeBitTimings bitTiming)
	{
		int result;
		// A grade never tallied reads as 0.
		this.bitsHittingByTimings.TryGetValue(bitTiming, out result);
		return result;
	}
}
