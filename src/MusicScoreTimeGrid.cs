/*
 * Converts between audio time and score position (a rolled-out measure and beat, or a running
 * quarter-note count) through a list of sync points. Each point holds an audio position, a score
 * position and a tempo in beats per second that holds until the next point. The constructor fills
 * the list in one of two ways: by walking the first part's measures and their tempo events, or
 * from start times the caller gives per measure. Both ways end by deriving each point's speed from
 * the gap to its successor. Lookups binary-search the list through one shared scratch point and a
 * comparer, then extrapolate linearly from the point found.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MusicScore;

public class MusicScoreTimeGrid
{
	/// <summary>
	/// Compared with the spread between the smallest and largest beatsPerSecond of all sync points.
	/// </summary>
	private const double SignificantTempoDifferenceThreshold = 0.00016666666666666666;

	/// <summary>
	/// Kept in ascending audio order, and the lookups assume the same order by rolled-out beat and
	/// by measure position; callers that edit this public list must keep all these orders.
	/// </summary>
	public List<MusicScoreTimeSyncPoint> synchronizationPoints = new List<MusicScoreTimeSyncPoint>();
	/// <summary>
	/// Maps each rolled-out measure index, in playback order where a score measure may occur more
	/// than once, to its score measure index.
	/// </summary>
	public readonly ReadonlyArray<int> RolledOutMeasureIds;
	
	/// <summary>
	/// Passing both lists as null lays out every measure from the score's tempo marks; otherwise
	/// both lists are required and must be the same length.
	/// </summary>
	public MusicScoreTimeGrid(Score parsedScore, IList<int> measureIndices = null, IList<TimeSpan> startPositions = null)
	{
		if (measureIndices == null && startPositions == null) // means we need to take all measures
		{
			RolledOutMeasureIds = ReadonlyArray.ToReadonlyArray(((ChromaSources.IScore)parsedScore).RolledOutMeasureIndices());
			InitializeFromScore(parsedScore);
		}
		else 
		{
			if (measureIndices == null || startPositions == null) throw new ArgumentException("Either measure indices or start positions is null.");
			if (measureIndices.Count != startPositions.Count) throw new ArgumentException("Measure indices and start positions must be of equal length.");

			RolledOutMeasureIds = ReadonlyArray.ToReadonlyArray(measureIndices);
			InitializeFromParameters(parsedScore, measureIndices, startPositions);
		}
	}

	/// <summary>
	/// Returns the last point at or before the time. A miss from BinarySearch is the complement of
	/// the insertion index, so ~index - 1 is the preceding point. Example: points at 0s, 2s and 4s
	/// searched for 3s give ~2, so index 1. Times before the first point are clamped to 0.
	/// </summary>
	private int findGridIndexFromTime(TimeSpan atAudioTime)
	{
		// The shared scratch point serves as the search key; only the field that the comparer
		// reads is set.
		MusicScoreTimeSyncPointTemp.AudioPosition = atAudioTime;
		int index = synchronizationPoints.BinarySearch(MusicScoreTimeSyncPointTemp, byTotalTime);
		if (index >= 0) return index;
		
		index = ~index - 1;
		if (index < 0) index = 0;
		return index;
	}
	
	/// <summary>
	/// Works like the time search, keyed on the running beat count and clamped to 0 in the same
	/// way.
	/// </summary>
	private int findGridIndexFromRolledOutBeatTime(double forRolledOutBeatIndex)
	{
		MusicScoreTimeSyncPointTemp.rolledOutBeatIndex = forRolledOutBeatIndex;
		int index = synchronizationPoints.BinarySearch(MusicScoreTimeSyncPointTemp, byRolledOutBeatTime);
		if (index >= 0) return index;
		
		index = ~index - 1;
		if (index < 0) index = 0;
		return index;
	}
	
	/// <summary>
	/// Is not clamped, so a measure before the first point returns -1 and the caller must handle
	/// it.
	/// </summary>
	private int findGridIndexFromMeasureIndex(int rolledOutMeasureIndex_)
	{
		MusicScoreTimeSyncPointTemp.rolledOutMeasureIndex = rolledOutMeasureIndex_;
		int index = synchronizationPoints.BinarySearch(MusicScoreTimeSyncPointTemp, byRolledOutMeasureIndex);
		if (index >= 0) return index;
		
		index = ~index - 1;
		return index;
	}

	/// <summary>
	/// The comparer orders points by measure plus beat divided by beatsPerMeasure, so all three
	/// fields of the key are set. A miss before the first point returns -1.
	/// </summary>
	private int findGridIndexFromMeasureAndBeat(int rolledOutMeasureIndex_, double beat_, double beatsPerMeasure)
	{
		MusicScoreTimeSyncPointTemp.rolledOutMeasureIndex = rolledOutMeasureIndex_;
		MusicScoreTimeSyncPointTemp.beat = beat_;
		MusicScoreTimeSyncPointTemp.beatsPerMeasure = beatsPerMeasure;
		int index = synchronizationPoints.BinarySearch(MusicScoreTimeSyncPointTemp, byRolledOutMeasureAndBeat);
		if (index >= 0) return index;
		
		index = ~index - 1;
		return index;
	}
	
	private MusicScoreTimeSyncPoint getCurrentGridPointFromRolledOutBeat(double rolledOutBeat_)
	{
		int index = findGridIndexFromRolledOutBeatTime(rolledOutBeat_);
		return synchronizationPoints[index];
	}

	public MusicScoreTimeSyncPoint GetCurrentSyncPointAtAudioTime(TimeSpan atAudioTime)
	{
		int index = findGridIndexFromTime(atAudioTime);
		return synchronizationPoints[index];
	}

	/// <summary>
	/// Every point moves by the same amount, so the gaps between points and the speeds derived from
	/// them stay valid.
	/// </summary>
	public void OffsetAllAudioSyncPoints(TimeSpan offset)
	{
		int len = synchronizationPoints.Count;
		for (int i = 0; i < len; ++i)
		{
			synchronizationPoints[i].AudioPosition += offset;
		}
	}

	/// <summary>
	/// Each point's speed is the number of quarter beats to the next point divided by the seconds
	/// between them. Example: measure 2 beat 0 at 4s, then measure 3 beat 0 at 6s, with 4 beats per
	/// measure, gives 4/2 = 2 beats per second. Multi-measure gaps are counted with the earlier
	/// point's measure length.
	/// </summary>
	public static void RecalculateSpeedsForSyncPoints(List<MusicScoreTimeSyncPoint> synchronizationPoints_)
	{
		// calculate correct speeds in grid for moving forward
		int count1 = synchronizationPoints_.Count - 1;
		for (int g = 0; g < count1; ++g)
		{
			MusicScoreTimeSyncPoint prevGridPoint = synchronizationPoints_[g];
			MusicScoreTimeSyncPoint gridPoint = synchronizationPoints_[g + 1];

			TimeSpan totalTimeDiff = gridPoint.AudioPosition - prevGridPoint.AudioPosition;
			int indexDifference = gridPoint.rolledOutMeasureIndex - prevGridPoint.rolledOutMeasureIndex;
			double beatTimeDiff = indexDifference * prevGridPoint.beatsPerMeasure + (gridPoint.beat - prevGridPoint.beat);
			prevGridPoint.beatsPerSecond = beatTimeDiff / totalTimeDiff.TotalSeconds;
			
			// The final point has no successor. It inherits the previous speed unless it already
			// holds a positive one; a 0 or NaN placeholder is overwritten.
			if (g + 1 == count1 && !(gridPoint.beatsPerSecond > 0.0))
			{
				gridPoint.beatsPerSecond = prevGridPoint.beatsPerSecond;
			}
		}
	}

	/// <summary>
	/// Works opposite to the speed pass: speeds stay fixed and positions are derived. Each point
	/// copies its predecessor's speed, so the first point's tempo spreads to all points. Example:
	/// first point at 0s, 2 beats/s, next point 4 beats on, gives 2s.
	/// </summary>
	public static void RecalculateAudioPositionsForSyncPoints(List<MusicScoreTimeSyncPoint> synchronizationPoints_)
	{
		int count1 = synchronizationPoints_.Count - 1;
		for (int g = 0; g < count1; ++g)
		{
			MusicScoreTimeSyncPoint prevGridPoint = synchronizationPoints_[g];
			MusicScoreTimeSyncPoint gridPoint = synchronizationPoints_[g + 1];

			gridPoint.beatsPerSecond = prevGridPoint.beatsPerSecond;

			double beatDiff = gridPoint.rolledOutBeatIndex - prevGridPoint.rolledOutBeatIndex;
			double secondsPerBeatPrev = 1.0 / prevGridPoint.beatsPerSecond;
			double seconds = beatDiff * secondsPerBeatPrev;
			gridPoint.AudioPosition = prevGridPoint.AudioPosition + TimeExtensions.SecondsToTimeSpan(seconds);
		}
	}
	
	/// <summary>
	/// Returns the beat counted from the start of the point's measure, not the running beat count.
	/// </summary>
	private static double calculateBeatOffsetForTimeFromGridPoint(TimeSpan currentAudioTime, MusicScoreTimeSyncPoint gridPoint)
	{
		TimeSpan elapsedTime = currentAudioTime - gridPoint.AudioPosition;
		double timeElapsed = elapsedTime.TotalSeconds;
		double beatsElapsed = timeElapsed * gridPoint.beatsPerSecond;
		return gridPoint.beat + beatsElapsed;
	}
	
	public int GetScoreMeasureIdForRolloutMeasureId(int rolledOutMeasureId)
	{
		return RolledOutMeasureIds[rolledOutMeasureId];
	}

	/// <summary>
	/// Enumerable.Min and Max throw on an empty list.
	/// </summary>
	public bool HasSignificantTempoChanges()
	{
		double minTempo = synchronizationPoints.Min(p => p.beatsPerSecond);
		double maxTempo = synchronizationPoints.Max(p => p.beatsPerSecond);
		var delta = maxTempo - minTempo;
		
		return delta > SignificantTempoDifferenceThreshold;
	}
	
	/// <summary>
	/// Before the first point this extrapolates backwards with the first point's speed; past the
	/// last point it continues at the last point's speed.
	/// </summary>
	public double GetRolledOutBeatForAudioTime(TimeSpan atAudioTime)
	{
		MusicScoreTimeSyncPoint grid = GetCurrentSyncPointAtAudioTime(atAudioTime);
		double beatDifference = (atAudioTime - grid.AudioPosition).TotalSeconds * grid.beatsPerSecond;
		double assumedBeat = grid.rolledOutBeatIndex + beatDifference;
		return assumedBeat;
	}

	/// <summary>
	/// Example: a point at running beat 8 at 10s with 2 beats/s, asked for beat 11, gives 10s +
	/// 3/2s = 11.5s.
	/// </summary>
	public TimeSpan GetAudioTimeForRolledOutBeatTime(double rolledOutBeat)
	{
		if (synchronizationPoints.Count <= 0) return TimeSpan.Zero;
		
		MusicScoreTimeSyncPoint gridPoint = getCurrentGridPointFromRolledOutBeat(rolledOutBeat);
		double rolledOutBeatDifference = rolledOutBeat - gridPoint.rolledOutBeatIndex;
		double secondsPerBeat = 1.0 / gridPoint.beatsPerSecond;
		double diff = rolledOutBeatDifference * secondsPerBeat;
		
		return gridPoint.AudioPosition + TimeExtensions.SecondsToTimeSpan(diff); // convert "absolute" beat difference into seconds difference
	}
	
	/// <summary>
	/// Works in two searches. The first search, by measure only, finds a measure length so a beat
	/// past the end of its measure can be carried into the following measures. The second search
	/// uses the exact position. Example: measure 3 beat 5 with 4 beats per measure becomes measure
	/// 4 beat 1.
	/// </summary>
	public TimeSpan GetAudioTimeForMusicScoreTime(int rolledOutMeasureIndex_, double beat_)
	{
		int gridIndex = findGridIndexFromMeasureIndex(rolledOutMeasureIndex_);
		if (gridIndex < 0)
		{
			gridIndex = 0;		
		}

		double beatsPerMeasure = synchronizationPoints[gridIndex].beatsPerMeasure;
		// Every carried measure uses the length of the point found by the first search.
		while (beat_ >= beatsPerMeasure)
		{
			rolledOutMeasureIndex_++;
			beat_ -= beatsPerMeasure;
		}

		gridIndex = findGridIndexFromMeasureAndBeat(rolledOutMeasureIndex_, beat_, beatsPerMeasure);
		if (gridIndex < 0)
		{
			gridIndex = 0;
		}

		MusicScoreTimeSyncPoint gridPoint = synchronizationPoints[gridIndex];
		
		int diffMeasures = rolledOutMeasureIndex_ - gridPoint.rolledOutMeasureIndex;

		// This happens when the target lies before the first point and the index was clamped to 0.
		// Each step moves the measure forward and takes one measure off the beat, so the beat
		// becomes a negative offset from the point's measure start.
		if (diffMeasures < 0 && rolledOutMeasureIndex_ >= 0)
		{
			while (rolledOutMeasureIndex_ < gridPoint.rolledOutMeasureIndex)
			{
				rolledOutMeasureIndex_++;
				beat_ -= beatsPerMeasure;
			}
			
			diffMeasures = 0;
		}

		// Beats from the point: whole measures, less the point's own beat, plus the target beat.
		// Example: point at measure 4 beat 2 at 12s, 2 beats/s, 4 per measure; target measure 5
		// beat 1 gives 4 - 2 + 1 = 3 beats, so 13.5s.
		double beatsInBetween = diffMeasures*gridPoint.beatsPerMeasure;

		double beatDifference = beatsInBetween - gridPoint.beat;
		
		double totalBeatTimeDifference = beatDifference + beat_;
		
		TimeSpan result = gridPoint.AudioPosition + TimeExtensions.SecondsToTimeSpan(totalBeatTimeDifference / gridPoint.beatsPerSecond);
		return result;
	}

	/// <summary>
	/// Counts in time-signature units rather than quarters and always returns true. Points built
	/// without a time signature hold zeros, and for those this throws.
	/// </summary>
	public bool GetMusicScoreTimeForAudioTime(TimeSpan atAudioTime, out int outRolledOutMeasureIndex, out int outRolledOutBeat)
	{
		MusicScoreTimeSyncPoint grid = GetCurrentSyncPointAtAudioTime(atAudioTime);

		if (grid.TimeSignatureNumerator == 0 || grid.TimeSignatureDenominator == 0)
		{
			throw new InvalidOperationException("Invalid time signature in MusicScoreTimeSyncPoint");
		}

		// Example: in 6/8, 3 quarters past a point at measure 10 beat 0 gives 3 * 2 = 6 eighths,
		// so measure 11 beat 0.
		var beatsPerQuarter = grid.TimeSignatureDenominator / 4.0;
		var beatsTotal = (int)Math.Floor(calculateBeatOffsetForTimeFromGridPoint(atAudioTime, grid) * beatsPerQuarter);
		var measureInScore = beatsTotal / grid.TimeSignatureNumerator;

		outRolledOutBeat = beatsTotal - measureInScore * grid.TimeSignatureNumerator;
		outRolledOutMeasureIndex = measureInScore + grid.rolledOutMeasureIndex;
		return true;
	}

	public int GetScoreTicksForAudioTime(TimeSpan atAudioTime, int ticksPerWholeNote)
	{
		// Math.Round rounds midpoints to the even integer by default.
		return (int)Math.Round(GetRolledOutBeatForAudioTime(atAudioTime) * ticksPerWholeNote);
	}
	
	/// <summary>
	/// Walks the rolled-out measures of the first part and keeps a running audio time at the tempo
	/// in force. The start tempo comes from the first tempo change, or defaults to one second per
	/// quarter. Speeds are derived again at the end from the positions produced.
	/// </summary>
	private void InitializeFromScore(Score par)
	{
		// update necessary values from missing time sync points
		int measureCount = RolledOutMeasureIds.Length;
		double secondsPerQuarter = 1.0;
		// find initial tempo and use it to calculate beats / second
		MusicScore.MusicChangeEvent<Tempo> tempoChange = MusicScore.Utilities.FindFirstTempoChange(par);
		if (tempoChange != null) {
			secondsPerQuarter = tempoChange.Item.SecondsPerQuarterNote;
		}

		TimeSpan audioTime = TimeSpan.Zero;
		double rolledOutBeatIndex = 0.0;
		double lastBeatsPerMeasure = 0.0;

		ReadOnlyCollection<MusicScore.Measure> measures = par.Parts[0].Measures;
		
		// generate time positions
		for (int rolledOutMeasureIndex = 0; rolledOutMeasureIndex < measureCount; rolledOutMeasureIndex++)
		{
			int scoreMeasureIndex = RolledOutMeasureIds[rolledOutMeasureIndex];
			MusicScore.Measure currentMeasure = measures[scoreMeasureIndex];

			// measure start
			double beatsPerMeasure = currentMeasure.MeasureDurationInQuarterNotes();
			double beat = 0.0;
			double beatsPerTick = 1.0 / currentMeasure.TicksPerQuarter;
			// lastBeatsPerMeasure starts at 0, so the first measure always gets a point; later
			// measures get a start point only when their length changes.
			if (beatsPerMeasure != lastBeatsPerMeasure) // approximate for time signature
			{
				lastBeatsPerMeasure = beatsPerMeasure;
				MusicScoreTimeSyncPoint newGridPoint = new MusicScoreTimeSyncPoint(rolledOutMeasureIndex, 0.0, audioTime, beatsPerMeasure, 1.0 / secondsPerQuarter, rolledOutBeatIndex, currentMeasure);
				addSortedMusicScoreTimeSyncPoint(synchronizationPoints, newGridPoint);
			}
			
			List<MusicChangeEvent<Tempo>> measureTempoChanges = currentMeasure.MeasureElements.OfType<MusicChangeEvent<Tempo>>().ToList();
			// change in middle of the measure means change in score editor
			if (measureTempoChanges.Any())
			{
				// Sorting by onset keeps beat rising, so each gap to the next tempo event is timed
				// at the tempo before that event.
				MusicScore.Utilities.SortByOnsetTick(measureTempoChanges);
			}
			foreach (MusicChangeEvent<Tempo> tempoEvent in measureTempoChanges)
			{
				// get the sync point between beats
				double currentBeat = tempoEvent.OnsetTick * beatsPerTick;
				double beatDifference = currentBeat - beat;
				TimeSpan timeDifference = TimeExtensions.SecondsToTimeSpan(beatDifference * secondsPerQuarter);
				beat += beatDifference;

				audioTime += timeDifference;
				secondsPerQuarter = tempoEvent.Item.SecondsPerQuarterNote;

				// A tempo event at beat 0 shares its audio position with the measure-start point,
				// and addSorted then replaces that point.
				MusicScoreTimeSyncPoint newGridPoint = new MusicScoreTimeSyncPoint(rolledOutMeasureIndex, beat, audioTime, beatsPerMeasure, 1.0 / secondsPerQuarter, rolledOutBeatIndex + beat, currentMeasure);
				addSortedMusicScoreTimeSyncPoint(synchronizationPoints, newGridPoint);
			}

			// pass through remainder of measure
			double remainingBeats = beatsPerMeasure - beat;
			double secondsPerRemainingMeasure = remainingBeats * secondsPerQuarter;
			audioTime += TimeExtensions.SecondsToTimeSpan(secondsPerRemainingMeasure);
			rolledOutBeatIndex += beatsPerMeasure;
		}

		RecalculateSpeedsForSyncPoints(synchronizationPoints);
	}

	/// <summary>
	/// Appends only. A later position is added, an equal position replaces the last point, and an
	/// earlier position is dropped.
	/// </summary>
	private static void addSortedMusicScoreTimeSyncPoint(IList<MusicScoreTimeSyncPoint> synchronizationPoints, MusicScoreTimeSyncPoint val)
	{
		if (synchronizationPoints.Count == 0)
		{
			synchronizationPoints.Add(val);
			return;
		}
		
		var last = synchronizationPoints.Last();
		if (val.AudioPosition > last.AudioPosition)
		{
			synchronizationPoints.Add(val);
		}
		else if (val.AudioPosition == last.AudioPosition)
		{
			synchronizationPoints[synchronizationPoints.Count - 1] = val;
		}
	}

	/// <summary>
	/// Point i is numbered as measure firstMeasureIndex + i, whatever measureIndices[i] holds. A
	/// negative score index keeps the previous measure length (4 at first) and gives a point with
	/// no time signature.
	/// </summary>
	private void InitializeFromParameters(Score par, IList<int> measureIndices, IList<TimeSpan> startPositions)
	{
		int measureCount = measureIndices.Count;
		double beatsPerMeasure = 4.0;
		synchronizationPoints.Clear();
		double rolledOutBeatIndex = 0.0;
		int firstMeasureIndex = measureIndices.First();

		// count the beats of the measures before the first given one
		if (firstMeasureIndex > 0)
		{
			for (int m = 0; m < firstMeasureIndex; m++)
			{
				MusicScore.Measure precedingMeasure = par.Parts[0].Measures[m];
				rolledOutBeatIndex += precedingMeasure.MeasureDurationInQuarterNotes();
			}
		}

		for (int i = 0; i < measureCount; i++)
		{
			int scoreMeasureIndex = measureIndices[i];
			MusicScore.Measure currentMeasure = null;
			if (scoreMeasureIndex >= 0)
			{
				currentMeasure = par.Parts[0].Measures[scoreMeasureIndex];
				beatsPerMeasure = currentMeasure.MeasureDurationInQuarterNotes();
			}

			// Speed 0 is a placeholder until the speed pass; the last point then takes its
			// predecessor's speed.
			MusicScoreTimeSyncPoint newGridPoint = new MusicScoreTimeSyncPoint(i + firstMeasureIndex, 0.0, startPositions[i], beatsPerMeasure, 0.0, rolledOutBeatIndex, currentMeasure);
			synchronizationPoints.Add(newGridPoint);
			rolledOutBeatIndex += beatsPerMeasure;
		}

		RecalculateSpeedsForSyncPoints(synchronizationPoints);

		// extrapolate the leading measures backwards using the tempo of the first sync point
		if (firstMeasureIndex > 0)
		{
			// Each new point goes in at the front and becomes firstPoint for the next earlier
			// measure, so the positions chain backwards at the original first speed.
			for (int m = firstMeasureIndex - 1; m >= 0; m--)
			{
				MusicScoreTimeSyncPoint firstPoint = synchronizationPoints.First();
				MusicScore.Measure leadingMeasure = par.Parts[0].Measures[m];
				double leadingBeats = leadingMeasure.MeasureDurationInQuarterNotes();
				double seconds = leadingBeats * (1.0 / firstPoint.beatsPerSecond);
				TimeSpan audioPosition = firstPoint.AudioPosition - TimeExtensions.SecondsToTimeSpan(seconds);
				MusicScoreTimeSyncPoint newGridPoint = new MusicScoreTimeSyncPoint(m, 0.0, audioPosition, leadingBeats, firstPoint.beatsPerSecond, firstPoint.rolledOutBeatIndex - leadingBeats, leadingMeasure);
				synchronizationPoints.Insert(0, newGridPoint);
			}

			// Speeds are derived again because the list order has changed.
			RecalculateSpeedsForSyncPoints(synchronizationPoints);
		}
	}

	private sealed class MusicScoreTimeSyncPointComparerRolledOutBeat : IComparer<MusicScoreTimeSyncPoint>
	{
		public int Compare(MusicScoreTimeSyncPoint x, MusicScoreTimeSyncPoint y)
		{
			return x.rolledOutBeatIndex.CompareTo(y.rolledOutBeatIndex);
		}
	}
	
	private sealed class MusicScoreTimeSyncPointComparerTotalTime : IComparer<MusicScoreTimeSyncPoint>
	{
		public int Compare(MusicScoreTimeSyncPoint x, MusicScoreTimeSyncPoint y)
		{
			return x.AudioPosition.CompareTo(y.AudioPosition);
		}
	}

	private sealed class MusicScoreTimeSyncPointComparerMeasure : IComparer<MusicScoreTimeSyncPoint>
	{
		public int Compare(MusicScoreTimeSyncPoint x, MusicScoreTimeSyncPoint y)
		{
			return x.rolledOutMeasureIndex.CompareTo(y.rolledOutMeasureIndex);
		}
	}

	private sealed class MusicScoreTimeSyncPointComparerFullTime : IComparer<MusicScoreTimeSyncPoint>
	{
		public int Compare(MusicScoreTimeSyncPoint x, MusicScoreTimeSyncPoint y)
		{
			// Example: measure 3, beat 2 of 4 gives 3.5.
			return x.GetNormalizedMeasurePosition().CompareTo(y.GetNormalizedMeasurePosition());
		}
	}

	/// <summary>
	/// One anchor in the grid. The beat counts from its measure start in quarter notes,
	/// rolledOutBeatIndex counts quarters from the start of the rolled-out score, and
	/// beatsPerSecond holds until the next point.
	/// </summary>
	public class MusicScoreTimeSyncPoint
	{
		public MusicScoreTimeSyncPoint(int _rolledOutMeasureIndex, double _beat, TimeSpan _totalTime, double _beatsPerMeasure, double _beatsPerSecond = 1.0, double _rolledOutBeatIndex = 0.0, ITimeSignature ts = null)
		{
			rolledOutMeasureIndex = _rolledOutMeasureIndex;
			rolledOutBeatIndex = _rolledOutBeatIndex;
			beat = _beat;
			AudioPosition = _totalTime;
			beatsPerMeasure = _beatsPerMeasure;
			beatsPerSecond = _beatsPerSecond;

			// Without a time signature the numerator and denominator stay 0.
			if (ts != null)
			{
				TimeSignatureNumerator = ts.Numerator;
				TimeSignatureDenominator = ts.Denominator;
			}
		}

		public int rolledOutMeasureIndex;
		public double rolledOutBeatIndex;
		public double beat;
		public TimeSpan AudioPosition { get; set; }
		public int TimeSignatureNumerator { get; private set; }
		public int TimeSignatureDenominator { get; private set; }
		public double beatsPerSecond;
		public double beatsPerMeasure;

		/// <summary>
		/// Returns the current tempo as beats per minute
		/// </summary>
		public double GetTempoBeatsPerMinute()
		{
			return 60.0 * beatsPerSecond;
		}

		public override string ToString()
		{
			return "Measure index: " + rolledOutMeasureIndex + ", beat = " + beat + ", audio time = " + AudioPosition + ", beats / measure = " + beatsPerMeasure + ", beats / second = " + beatsPerSecond + ", tempo BPM = " + GetTempoBeatsPerMinute() + ", rolled-out beat = " + rolledOutBeatIndex;
		}
		
		public double GetNormalizedMeasurePosition()
		{
			return rolledOutMeasureIndex + beat / beatsPerMeasure;
		}
	}
	
	/// <summary>
	/// One instance of each comparer is shared by every search on this grid.
	/// </summary>
	private readonly MusicScoreTimeSyncPointComparerRolledOutBeat byRolledOutBeatTime = new MusicScoreTimeSyncPointComparerRolledOutBeat();
	private readonly MusicScoreTimeSyncPointComparerTotalTime byTotalTime = new MusicScoreTimeSyncPointComparerTotalTime();
	private readonly MusicScoreTimeSyncPointComparerMeasure byRolledOutMeasureIndex = new MusicScoreTimeSyncPointComparerMeasure();
	private readonly MusicScoreTimeSyncPointComparerFullTime byRolledOutMeasureAndBeat = new MusicScoreTimeSyncPointComparerFullTime();

	/// <summary>
	/// The scratch search key that all find methods overwrite, so lookups on one instance share
	/// this state.
	/// </summary>
	MusicScoreTimeSyncPoint MusicScoreTimeSyncPointTemp = new MusicScoreTimeSyncPoint(0,0.0,TimeSpan.Zero,0.0);
}
