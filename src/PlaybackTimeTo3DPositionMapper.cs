/*
 * Converts playback time to a one-dimensional scroll position with piecewise linear segments, each
 * given by a start time, a start position and a constant speed in position units per second. Awake
 * installs a single default segment, and CreateMappingFromExerciseSong replaces it with per-bar
 * speeds taken from how short the exercise events are. Lookups binary-search the parallel arrays,
 * so playbackTimes, and positions for reverse lookups, must be increasing. RecalculatePositions
 * and RecalculateSpeeds derive one array from the others. Listeners are notified after positions
 * are rebuilt.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public interface IPlaybackTimeMapper<T>
{
	T GetPosition(TimeSpan playbackTime);
}


/// <summary>
/// Class that calculates the 3D-positions of
/// game elements based on their playback time.
/// Conversion is made with piece-wise linear interpolation.
/// </summary>
public class PlaybackTimeTo3DPositionMapper : MonoBehaviour, IPlaybackTimeMapper<float> {

	#region Public NonSerialized Fields

	/// <summary>
	/// Entry i of each array describes one segment: speeds[i] applies from playbackTimes[i] until
	/// the next entry's time.
	/// </summary>
	public TimeSpan[] playbackTimes;
	public float[] positions;

	public double[] speeds;

	#endregion Public NonSerialized Fields

	#region Event

	public event PositionsRecalculatedHandler OnPositionsRecalculated;

	#endregion Event

	#region Unity Messages

	private void Awake()
	{
		const float DefaultBpm = 6f;

		this.CreateDefaultLinearMapping(DefaultBpm);
	}

	#endregion Unity Messages

	#region Public Methods

	public void CreateDefaultLinearMapping(float bpm)
	{
		this.CreateGridPoints(1);

		// Starting the only segment an hour before zero puts every realistic time, including a
		// negative lead-in, inside it. With bpm 6, positions[0] is -21600, so a time of 2 s maps
		// to -21600 + 3602 × 6 = 12.
		this.playbackTimes[0] = TimeSpan.FromHours(-1);
		this.positions[0] = (float) (this.playbackTimes[0].TotalSeconds * bpm);
		this.speeds[0] = bpm;

		if (this.OnPositionsRecalculated != null) {
			this.OnPositionsRecalculated();
		}
	}

	public void CreateMappingFromExerciseSong(ExerciseSong exerciseSong) {

		int queueLength = exerciseSong.GetExerciseEventCount();

		if (queueLength <= 0) {
			this.CreateDefaultLinearMapping(6f);
			return;
		}

        const float MaxBpm = 3.5f;
		const float WaitingThreshold = 6.5f;

		TempoTrack tempoTrack = exerciseSong.TempoTrack;

		var barStartIndices = tempoTrack.BarStartIndices;
		var beatPositions = tempoTrack.BeatPositions;

		int barCount = barStartIndices.Length;
		TimeSpan[] barTimes = new TimeSpan[barCount];
		for (int i = 0; i < barCount; ++i) {
			barTimes[i] = beatPositions[barStartIndices[i]];
		}

		float[] barSpeeds = new float[barCount];
		for (int i = 0; i < barCount; ++i) {
			barSpeeds[i] = -1;
		}

		float maxBPM = MaxBpm;
		for (int i = 0; i < queueLength; ++i) {
			TimeRange timeRange = exerciseSong[i].Time;
			var duration = timeRange.Duration;
			// Speed is the inverse of the event's duration, with durations floored at 0.01 s. A
			// 0.1 s event gives 10, and any result below 3.5 is raised to 3.5.
			var speed = 1f / (float)TimeExtensions.Max(TimeSpan.FromSeconds(0.01), duration).TotalSeconds;
			if (speed < MaxBpm) {
				speed = MaxBpm;
			}

			int priorBarIndex = 0;
			int nextBarIndex;
			ArrayHelpers.FindPriorAndNextElementsInIncreasingArray(barTimes, timeRange.Start,
				out priorBarIndex, out nextBarIndex);
			// Above 6.5, only 30% of the excess counts toward the bar: speed 10 gives 0.3 × 3.5 +
			// 6.5 = 7.55. Each bar keeps the highest such value among the events that start in it.
			float barSpeed = speed > WaitingThreshold ? 0.3f * (speed - WaitingThreshold) + WaitingThreshold : speed;
			if (priorBarIndex >= 0 && barSpeed > barSpeeds[priorBarIndex]) {
				barSpeeds[priorBarIndex] = barSpeed;
			}
			if (speed > maxBPM) {
				maxBPM = speed;
			}
		}
			
			
		// If no event is faster than the threshold, one uniform mapping at the highest speed seen
		// is used instead of per-bar segments.
		if (maxBPM <= WaitingThreshold) {
			this.CreateDefaultLinearMapping(maxBPM);
			return;
		}
		List<TimeSpan> times = new List<TimeSpan>();
		List<double> speeds = new List<double>();

		float prevSpeed = 1.0f;
		for (int i = 0; i < barCount; ++i) {
			// Bars with no events keep -1 and are skipped. Slower bars are raised to 6.5, and a
			// bar within 0.1 of the last emitted speed adds no segment. Because prevSpeed starts
			// at 1.0, the first bar that has events always adds one.
			if (barSpeeds[i] < 0) {
				continue;
			}
			if (barSpeeds[i] < WaitingThreshold) {
				barSpeeds[i] = WaitingThreshold;
			}
			float diff = Mathf.Abs(prevSpeed - barSpeeds[i]);
			if (diff < 0.1f) {
				continue;
			}

			if (barSpeeds[i] > WaitingThreshold) {
				times.Add(barTimes[i]);
				speeds.Add(barSpeeds[i]);
				prevSpeed = barSpeeds[i];
			} else {
				times.Add(barTimes[i]);
				speeds.Add(WaitingThreshold);
				prevSpeed = WaitingThreshold;
			}
		}

		// The first segment is stretched back to -100 s so earlier times still fall inside it. Its
		// position stays 0 because the new positions array starts zeroed.
		times[0] = TimeSpan.FromSeconds(-100);

		this.playbackTimes = times.ToArray();
		this.speeds = speeds.ToArray();

		this.positions = new float[this.speeds.Length];
		this.RecalculatePositions();
	}

	// Recalculates approximated positions based on current positions and speeds.
	public void RecalculatePositions() {
		for (int i = 1; i < this.positions.Length; ++i) {
			// Each point continues the previous segment: with times 0 s and 2 s and speeds[0] of
			// 7, positions[1] is positions[0] + 14.
			this.positions[i] = (float)(this.positions[i - 1] + (this.playbackTimes[i] - this.playbackTimes[i - 1]).TotalSeconds * this.speeds[i - 1]);
		}

		if (this.OnPositionsRecalculated != null) {
			this.OnPositionsRecalculated();
		}
	}

	// Recalculates speeds using average speed between positions defined by playback time and current position.
	public void RecalculateSpeeds() {

		// At least two points are needed to form a segment.
		if (this.positions.Length <= 1) {
			return;
		}
		for (int i = 1; i < this.positions.Length; ++i) {
			var timeDistance = this.playbackTimes[i] - this.playbackTimes[i - 1];
			var positionDistance = this.positions[i] - this.positions[i - 1];
			this.speeds[i - 1] = (float)(positionDistance / timeDistance.TotalSeconds);
		}

		// The last point has no following point, so it reuses the speed of the segment before it.
		this.speeds[this.positions.Length - 1] = this.speeds[this.positions.Length - 2];
	}

	public int GetSpeedPointIndexForTime(TimeSpan playbackTime) {
		// BinarySearch returns the matching index or the complement of the insertion point. The
		// helper turns that into a segment index and clamps values below 0 to 0, so times before
		// the first point extend segment 0.
		var index = Array.BinarySearch(this.playbackTimes, playbackTime);

		return this.GetNonNegativePriorElementIndex(index);
	}

	public float GetPositionForPlaybackTimePoint(TimeSpan playbackTime, int speedPointIndex)
	{
		return (float) (this.positions[speedPointIndex] + (playbackTime - this.playbackTimes[speedPointIndex]).ScaleBy(this.speeds[speedPointIndex]).TotalSeconds);
	}

	public float GetPosition(TimeSpan playbackTime)
	{
		int index = this.GetSpeedPointIndexForTime(playbackTime);

		return this.GetPositionForPlaybackTimePoint(playbackTime, index);
	}

	public double GetSpeed(TimeSpan playbackTime)
	{
		return this.speeds[this.GetSpeedPointIndexForTime(playbackTime)];
	}

	public TimeSpan GetPlaybackTimeForPosition(float position) {

		var index = Array.BinarySearch(this.positions, position);

		index = this.GetNonNegativePriorElementIndex(index);

		float distanceFromStart = position - this.positions[index];
		var timeFromStart = this.playbackTimes[index];

		// Inverse of GetPosition: the remaining distance past the segment start is divided by that
		// segment's speed and added to its start time.
		return timeFromStart + TimeExtensions.SecondsToTimeSpan(distanceFromStart / this.speeds[index]);
	}

	#endregion Public Methods

	#region Private Methods

	private void CreateGridPoints(int count) {
		this.playbackTimes = new TimeSpan[count];
		this.positions = new float[count];
		this.speeds = new double[count];
	}

	private int GetNonNegativePriorElementIndex(int index) {
		int priorIndex = ArrayHelpers.GetPriorOrSameElementIndexFromBinarySearchResult(index);
		if (priorIndex < 0) {
			priorIndex = 0;
		}

		return priorIndex;
	}

	#endregion Private Methods

	#region Delegate

	public delegate void PositionsRecalculatedHandler();

	#endregion
}
