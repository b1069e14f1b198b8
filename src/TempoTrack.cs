/*
 * Builds an ascending list of beat times, marks which beats open a bar, and answers lookups from a
 * time to a beat, a bar or the nearest beat. CreateTempoTrack asks the score grid for each beat of
 * every measure. It adds whole bars of pre-roll before the first measure and further bars after
 * the last, so lookups still work slightly outside the score. BarStartIndices holds indices into
 * BeatPositions, and the binary searches rely on both lists being in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MusicScore;

public class TempoTrack
{
	public readonly ReadonlyArray<TimeSpan> BeatPositions;
	public readonly ReadonlyArray<int> BarStartIndices;

	public TempoTrack(IEnumerable<TimeSpan> anInBeatPositions, IEnumerable<int> anInBarStartIndices)
	{
		BeatPositions = anInBeatPositions.ToReadonlyArray();
		BarStartIndices = anInBarStartIndices.ToReadonlyArray();
	}

	public static TempoTrack CreateTempoTrack(IList<MusicScore.ITimeSignature> aTimeSignatures, MusicScore.ScoreTimeGrid aGrid)
	{
		var beatPositions = new List<TimeSpan>();
		var barStarts = new List<int>();
		FillBeatPositionsAndBarStarts(aTimeSignatures, aGrid, beatPositions, barStarts);
		return new TempoTrack(beatPositions, barStarts);
	}

	/// <summary>
	/// Returns the bar containing the beat as an index into BarStartIndices, which also counts
	/// pre-roll bars. With bar starts [0,4,8], beat 6 is not found, its insertion point is 2, and
	/// the result is 1. A beat before the first bar gives -1.
	/// </summary>
	public int GetMeasureIndexForBeatId(int anInBeatId)
	{
		var index = BarStartIndices.BinarySearch(anInBeatId);
		if (index < 0)
		{
			index = ~index - 1;
		}
		return index;
	}

	/// <summary>
	/// Returns the input time unchanged when the track has no bars.
	/// </summary>
	public TimeSpan FindNearestAtMeasureStartTime(TimeSpan aTime)
	{
		var beatIndex = TimeSpanToNearestBeatAtMeasureStart(aTime);
		return beatIndex.HasValue ? BeatPositions[beatIndex.Value] : aTime;
	}

	/// <summary>
	/// Scans every beat. On a tie the earlier beat wins, and an empty track yields TimeSpan.Zero.
	/// </summary>
	public TimeSpan FindNearestBeat(TimeSpan aTime)
	{
		var nearest = TimeSpan.Zero;
		var minDistance = TimeSpan.MaxValue;

		for (var i = 0; i < BeatPositions.Length; i++)
		{
			var distance = (aTime - BeatPositions[i]).Duration();
			if (distance < minDistance)
			{
				minDistance = distance;
				nearest = BeatPositions[i];
			}
		}

		return nearest;
	}

	/// <summary>
	/// Returns the last beat at or before the time, or -1 for a time before the first beat.
	/// </summary>
	public int GetBeatIndex(TimeSpan aTime)
	{
		var index = BeatPositions.BinarySearch(aTime);
		if (index < 0)
		{
			index = ~index - 1;
		}
		return index;
	}

	public int GetMeasureIndex(TimeSpan aTime)
	{
		var beatIndex = GetBeatIndex(aTime);
		return GetMeasureIndexForBeatId(beatIndex);
	}

	public List<TimeSpan> CreateMeasureStartPositions()
	{
		var positions = new List<TimeSpan>(BarStartIndices.Length);
		for (var i = 0; i < BarStartIndices.Length; i++)
		{
			positions.Add(BeatPositions[BarStartIndices[i]]);
		}
		return positions;
	}

	private static void FillBeatPositionsAndBarStarts(IList<MusicScore.ITimeSignature> aTimeSignatures, MusicScore.ScoreTimeGrid aGrid, List<TimeSpan> aBeatPositions, List<int> aBarStarts)
	{
		var measureCount = aGrid.MeasureStructure.MeasureIndices.Length;
		if (measureCount == 0)
		{
			return;
		}

		Action<int, int, double> addMeasure = (measureIndex, beatCount, beatDuration) =>
			{
				aBarStarts.Add(aBeatPositions.Count);

				for (var beat = 0; beat < beatCount; beat++)
				{
					var position = new MusicScore.ScorePosition(measureIndex, beat, 0);
					var time = aGrid.FromScorePosition(position);
					aBeatPositions.Add(time);
				}
			};

		var beatDurationInQuarters = 1.0;
		var beatsPerMeasure = 4;
		// A signature index outside the list keeps the previous meter, which starts as four
		// one-quarter-note beats.
		Action<int> updateTimeSignature = measure =>
			{
				var signatureIndex = aGrid.MeasureStructure.MeasureIndices[measure];
				if (signatureIndex >= 0 && signatureIndex < aTimeSignatures.Count)
				{
					beatDurationInQuarters = aTimeSignatures[signatureIndex].BeatDurationInQuarterNotes();
					beatsPerMeasure = aTimeSignatures[signatureIndex].Numerator;
				}
			};

		updateTimeSignature(0);

		// The pre-roll uses the first measure's meter and the spacing between its first two beats.
		// Bar starts fall on every beatsPerMeasure-th pre-roll beat, and these line up because the
		// pre-roll is made of whole bars.
		var start = aGrid.FromScorePosition(0, 0, 0);
		var beatDelta = aGrid.FromScorePosition(0, 1, 0) - start;
		aBeatPositions.AddRange(Generate(start, beatDelta, beatsPerMeasure, TimeSpan.FromSeconds(8)));
		aBarStarts.AddRange(Enumerable.Range(0, aBeatPositions.Count).Where(index => index % beatsPerMeasure == 0));

		for (var measure = 0; measure < aGrid.MeasureStructure.MeasureIndices.Length; measure++)
		{
			updateTimeSignature(measure);
			addMeasure(measure, beatsPerMeasure, beatDurationInQuarters);
		}

		// After the score, bars keep the last meter. They are added until a beat lies more than
		// ten seconds past the last score beat, or until 128 bars have been added.
		var endLimit = aBeatPositions.Last() + TimeSpan.FromSeconds(10);
		const int MaxExtraMeasures = 128;
		for (var measure = measureCount; measure < measureCount + MaxExtraMeasures; measure++)
		{
			addMeasure(measure, beatsPerMeasure, beatDurationInQuarters);

			if (aBeatPositions.Last() > endLimit)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Returns whole bars of beats that end one beat before aStart and cover at least aMinimum.
	/// With a 0.5 s beat, 4 beats per bar and 8 s, a bar lasts 2 s, so 4 bars give 16 beats,
	/// running from 8 s before aStart to 0.5 s before it.
	/// </summary>
	private static IEnumerable<TimeSpan> Generate(TimeSpan aStart, TimeSpan aDelta, int aCountPerMeasure, TimeSpan aMinimum)
	{
		if (aCountPerMeasure <= 0 || aDelta <= TimeSpan.Zero)
		{
			return Enumerable.Empty<TimeSpan>();
		}

		var measureDuration = aDelta.ScaleBy(aCountPerMeasure);
		var measureCount = (int)Math.Ceiling(aMinimum.TotalSeconds / measureDuration.TotalSeconds);
		var beatCount = measureCount * aCountPerMeasure;
		var first = aStart - aDelta.ScaleBy(beatCount);

		return EnumerableExtensions.Generate(first, t => t + aDelta).Take(beatCount);
	}

	private int? TimeSpanToNearestBeatAtMeasureStart(TimeSpan aTime)
	{
		var minDistance = TimeSpan.MaxValue;
		int? nearest = null;
		for (int count = BarStartIndices.Length, i = 0; i < count; i++)
		{
			var beatIndex = BarStartIndices[i];
			var distance = (BeatPositions[beatIndex] - aTime).Duration();
			if (distance < minDistance)
			{
				minDistance = distance;
				nearest = beatIndex;
			}
		}

		return nearest;
	}
}
