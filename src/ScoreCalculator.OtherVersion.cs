/*
 * Tracks score for played events. Each hit adds a base amount plus chord and timing bonuses,
 * scaled by the current multiplier, to both a part score and a total score. The multiplier moves
 * between levels through a Points counter that hits raise and misses lower. ResetPart clears the
 * per-part counters and judgement tallies, and Reset also restores the total and the multiplier.
 * Value changes are announced through instance events, while hits and misses go through static
 * events shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.Assertions;

/// <summary>
/// Class that is responsible for keeping and counting score
/// </summary>
public class ScoreCalculator {
	public const int InitialMultiplier = 3;
	public const int PointsPerMultiplier = 5;
	public const int MaxMultiplier = 5;

	public static event EventHandler CorrectPlayed;

	public static event EventHandler WrongPlayed;

	public event EventHandler PointsChanged;

	public event EventHandler MultiplierChanged;

	public event EventHandler TotalScoreChanged;

	public event EventHandler PartScoreChanged;

	public ScoreCalculator() {
		this.Reset();
	}

	// Number of points current multiplier level has
	public int Points {
		get {
			return this.points;
		}

		private set {
			if (this.points == value) {
				return;
			}

			// Gains are dropped at the top multiplier and losses at multiplier 0, but
			// PointsChanged still fires. At multiplier 3 with points 5, a hit sets 6, which
			// becomes multiplier 4 with points 1. With points 1, a miss sets 0, which lowers the
			// multiplier and sets points to 5.
			if (value > this.points && this.Multiplier == ScoreCalculator.MaxMultiplier) {
				//Lets not add points if multiplier is max
			} else {
				if (value < this.points && this.Multiplier == 0) {
					//Lets not go negative
				} else {
					if (value > ScoreCalculator.PointsPerMultiplier) {
						this.Multiplier++;
						this.points = 1;
					} else if (value <= 0) {
						this.Multiplier--;
						this.points = ScoreCalculator.PointsPerMultiplier;
					} else {
						this.points = value;
					}
				}
			}

			if (this.PointsChanged != null) {
				this.PointsChanged(this, EventArgs.Empty);
			}
		}
	}

	// Current multiplier level
	public int Multiplier {
		get {
			return this.multiplier;
		}

		private set {
			if (this.multiplier == value) {
				return;
			}

			this.multiplier = value;

			if (this.MultiplierChanged != null) {
				this.MultiplierChanged(this, EventArgs.Empty);
			}
		}
	}

	public int TotalScore {
		get {
			return this.totalScore.Value;
		}

		private set {
			if (this.totalScore.Value == value) {
				return;
			}

			this.totalScore.Value = value;

			if (this.TotalScoreChanged != null) {
				this.TotalScoreChanged(this, EventArgs.Empty);
			}
		}
	}

	public int PartScore {
		get {
			return this.partScore.Value;
		}

		private set {
			if (this.partScore.Value == value) {
				return;
			}

			this.partScore.Value = value;

			if (this.PartScoreChanged != null) {
				this.PartScoreChanged(this, EventArgs.Empty);
			}
		}
	}

	public int NotesHit {
		get; private set;
	}

	public int ChordsHit {
		get; private set;
	}

	public int EventCount {
		get; private set;
	}

	public void AddPlayedEvent(bool hit, GradeBitTimings judgement, bool threeDNote, bool isLastOfChord) {
		// Update score
		if (hit) {
			if (threeDNote) {
				this.NotesHit++;
			} else {
				this.ChordsHit++;
			}
			// A Perfect hit that completes a chord scores (100 + 300 + 100) × multiplier, which is
			// 1500 at multiplier 3. Early and Late hits get no timing bonus.
			int scoreToAdd = 100; // Base score

			if (isLastOfChord) {
				scoreToAdd += 300; // Extra score for completing a chord
			}

			switch (judgement) {
			case GradeBitTimings.BitEarly: // fall-through
			case GradeBitTimings.BitLate:
				scoreToAdd += 50;
				break;
			case GradeBitTimings.Perfect:
				scoreToAdd += 100;
				break;
			}
				
			this.AddJudgement(judgement, 1);

			// This uses the multiplier from before this event's Points update, so a step up takes
			// effect from the next hit.
			scoreToAdd *= this.Multiplier;

			this.PartScore += scoreToAdd;
			this.TotalScore += scoreToAdd;

			if (ScoreCalculator.CorrectPlayed != null) {
				ScoreCalculator.CorrectPlayed(this, EventArgs.Empty);
			}

		} else {
			if (ScoreCalculator.WrongPlayed != null) {
				ScoreCalculator.WrongPlayed(this, EventArgs.Empty);
			}
		}

		// Update multiplier and points
		this.Points += hit ? 1 : -1;

		this.EventCount++;

	}

	public void Reset() {
		this.TotalScore = 0;
		// Multiplier is restored before Points because, while Multiplier is still 0, the Points
		// setter ignores any lower value.
		this.Multiplier = ScoreCalculator.InitialMultiplier;
		this.Points = 1;
		this.ResetPart();
	}

	public void ResetPart() {
		this.PartScore = 0;
		this.NotesHit = 0;
		this.ChordsHit = 0;
		this.EventCount = 0;
		this.judgementCounts.Clear();
	}

	private void AddJudgement(GradeBitTimings judgement, int value) {
		var key = judgement;
		// A judgement seen for the first time is added with a count of 0 before being incremented.
		bool exists = this.judgementCounts.ContainsKey(key);
		if (!exists) {
			this.judgementCounts.Add(key, 0);
		}
		this.judgementCounts[key] += value;
	}

	public int[] GetJudgementCounts() {
		// The counts always come in the order Early, BitEarly, Perfect, BitLate, Late, and any
		// judgement never recorded counts as 0.
		var results = new int[] {
			this.GetJudgementCount(GradeBitTimings.Early),
			this.GetJudgementCount(GradeBitTimings.BitEarly),
			this.GetJudgementCount(GradeBitTimings.Perfect),
			this.GetJudgementCount(GradeBitTimings.BitLate),
			this.GetJudgementCount(GradeBitTimings.Late)
		};
		return results;
	}

	private int GetJudgementCount(GradeBitTimings key) {
		int value = 0;
		this.judgementCounts.TryGetValue(key, out value);
		return value;
	}

	private XorredInt totalScore = new XorredInt(0);

	private XorredInt partScore = new XorredInt(0);

	private Dictionary<GradeBitTimings, int> judgementCounts = new Dictionary<GradeBitTimings, int>();

	private int points;

	private int multiplier;
}
