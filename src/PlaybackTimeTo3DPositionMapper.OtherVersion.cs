using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using static TimeExtensions;

/// <summary>
/// Maps the playback time of exercise song to a right-to-left X position in the tabulature
/// display.
/// </summary>
public class PlaybackTimeTo3DPositionMapper : MonoBehaviour, IPositionMapper<float> {

    public delegate void PositionsRecalculatedHandler();

    /// <summary>
    /// Playback times for which positions are calculated. Interpolation is used for the in between
    /// times.
    /// </summary>
    public TimeSpan[] playbackTimes;

    /// <summary>
    /// Positions are screen cordinates in the display. Positions are calculated automatically
    /// for given playbackTimes per calculateMappings -method.
    /// </summary>
    public float[] positions;

    /// <summary>
    /// Scrolling speed (units/second) of each is corresponding to interval in the initial grid.
    /// </summary>
    public double[] speeds;


    /// <summary>
    /// Emitted when the positions have been (re)calculated based on configured grid.
    /// </summary>
    public event PositionsRecalculatedHandler OnPositionsRecalculated;

    /// <summary>
    /// Gives a usable one-point mapping before any exercise data, so GetPosition works from the
    /// start.
    /// </summary>
    private void Awake() {
        CreateDefaultLinearMapping(6.0f);
    }

    /// <summary>
    /// Creates a default linear mapping.
    /// </summary>
    public void CreateDefaultLinearMapping(float metersPerSecond) {
        CreateGridPoints(1);

        // A single grid point at -1 hour means every real playback time lies after it. At 6
        // units/s its position is -21600, which puts time 0 at position 0.
        playbackTimes[0] = TimeSpan.FromHours(-1);

        // Part of the song before the actual start time
        // should be visible from the beginning
        positions[0] = (float)(playbackTimes[0].TotalSeconds * metersPerSecond);
        speeds[0] = metersPerSecond;

        if (OnPositionsRecalculated != null) {
            OnPositionsRecalculated();
        }
    }

    /// <summary>
    /// The three arrays always share a length; index i describes the same grid point in each.
    /// </summary>
    private void CreateGridPoints(int n) {
        playbackTimes = new TimeSpan[n];
        positions = new float[n];
        speeds = new double[n];
    }

    /// <summary>
    /// Calculates the mapping slow down the movement near the events and keep a fixed simple
    /// speed the rest of the time
    /// </summary>
    public void CreateMapping(ExerciseData exerciseData, TempoTrack tempoTrack) {
        if (exerciseData.IsEmpty) {
            CreateDefaultLinearMapping(6.0f);
            return;
        }

        // measureStartTimes must be ascending for BinarySearch below.
        ReadonlyArray<int> measureStartBeatIndices = tempoTrack.BarStartIndices;
        int measureCount = measureStartBeatIndices.Length;
        List<TimeSpan> measureStartTimes = tempoTrack.CreateMeasureStartPositions();
        float[] measureSpeeds = new float[measureCount];

        for (int i = 0; i < measureCount; i++) {
            // -1 marks measures with no events; they are skipped when building the grid.
            measureSpeeds[i] = -1f;
        }

        //default values
        float defaultSlowDownSpeed = 3.5f;
        float regularSpeed = defaultSlowDownSpeed; //will be set to values calculated by formula below

        // and get the duration info
        foreach (var exerciseEvent in exerciseData.EnumerateEvents()) {
            // Speed is the inverse of event duration. The duration is floored at 10 ms, so a
            // zero-length event gives 100 instead of dividing by zero. For example, a 0.25 s note
            // gives 4.
            float speedForThisEvent = 1f / (float)Max(TimeSpan.FromSeconds(0.01), exerciseEvent.Time.Duration).TotalSeconds;

            // The per-event speed is at least the default slow down speed
            speedForThisEvent = Mathf.Max(speedForThisEvent, defaultSlowDownSpeed);

            int measureNumber = measureStartTimes.BinarySearch(exerciseEvent.Onset);

            // if no exact match take the latest
            if (measureNumber < 0) {
                // ~result is the insertion index; minus one picks the measure starting before the
                // onset. An onset before the first measure gives -1 and is skipped below.
                measureNumber = ~measureNumber - 1;
            }

            // Compresses speeds above 6.5, to prevent too fast moving. For example, 10 becomes
            // 0.3 × 3.5 + 6.5 = 7.55.
            float measureSpeed = speedForThisEvent > 6.5f ? 0.3f * (speedForThisEvent - 6.5f) + 6.5f : speedForThisEvent;

            // do not destroy other speed values by taking the highest
            // of the events in this measure
            if (measureNumber >= 0 && measureSpeed > measureSpeeds[measureNumber]) {
                measureSpeeds[measureNumber] = measureSpeed;
            }

            // regularSpeed keeps the uncompressed value.
            if (speedForThisEvent > regularSpeed) {
                regularSpeed = speedForThisEvent;
            }
        }

        // if already close enough keep the speed in all measures
        if (regularSpeed <= 6.5f) {
            // No event needs more than 6.5, so one linear mapping at that speed covers the whole
            // song.
            CreateDefaultLinearMapping(regularSpeed);
            return;
        }

        // optimize the linear speed mapping to fewer measures
        // which either have events play slower, or keep a regular speed

        List<TimeSpan> optimalStartTimes = new List<TimeSpan>();
        List<double> optimalSpeeds = new List<double>();
        float prevMeasureSpeed = 1f;

        for (int i = 0; i < measureCount; i++) {
            if (measureSpeeds[i] < 0) {
                continue;
            }

            // Clamped up to 6.5, so every measure with events is at least the regular speed.
            if (measureSpeeds[i] < 6.5f) {
                measureSpeeds[i] = 6.5f;
            }

            // prevMeasureSpeed starts at 1, so the first measure with events differs by at least
            // 5.5 and always adds a point.
            float speedDifference = Mathf.Abs(prevMeasureSpeed - measureSpeeds[i]);

            // difference small enough to use a regular speed -> skip
            if (speedDifference < 0.1f)
                continue;

            if (measureSpeeds[i] > 6.5f) {
                optimalStartTimes.Add(measureStartTimes[i]);
                optimalSpeeds.Add(measureSpeeds[i]);

                prevMeasureSpeed = measureSpeeds[i];
            }
            else {
                optimalStartTimes.Add(measureStartTimes[i]);
                optimalSpeeds.Add(6.5f);
                prevMeasureSpeed = 6.5f;
            }
        }

        // positions[0] stays 0, so the track origin sits at -100 s and all later positions build
        // from there.
        optimalStartTimes[0] = TimeSpan.FromSeconds(-100);

        playbackTimes = optimalStartTimes.ToArray();
        speeds = optimalSpeeds.ToArray();
        positions = new float[speeds.Length];

        RecalculatePositions();
    }

    public void RecalculatePositions() {
        for (int i = 1; i < positions.Length; i++) {
            // Cumulative: previous position plus elapsed seconds times the previous segment's
            // speed. For example, points at 0 s and 2 s with speed 7 give positions[1] =
            // positions[0] + 14.
            positions[i] = (float)(positions[i - 1] + (playbackTimes[i] - playbackTimes[i - 1]).TotalSeconds * speeds[i - 1]);
        }

        if (OnPositionsRecalculated != null) {
            OnPositionsRecalculated();
        }
    }

    public void RecalculateSpeeds() {
        // Needs at least two points; with 0 or 1 the speeds are left unchanged.
        if (positions.Length <= 1)
            return;

        for (int i = 1; i < positions.Length; i++) {
            var diffInPlaybackTime = playbackTimes[i] - playbackTimes[i - 1];
            var diffInPositions = positions[i] - positions[i - 1];

            speeds[i - 1] = (float)(diffInPositions / diffInPlaybackTime.TotalSeconds);
        }

        // The last point has no following point, so it repeats the previous segment's speed.
        speeds[positions.Length - 1] = speeds[positions.Length - 2];
    }

    public int GetSpeedPointIndexForTime(System.TimeSpan time) {
        // playbackTimes must be ascending.
        int binarySearchResult = System.Array.BinarySearch(playbackTimes, time);
        return GetNonNegativePriorElementIndex(binarySearchResult);
    }

    public float GetPositionForPlaybackTimePoint(System.TimeSpan time, int speedPointIndex) {
        // Linear from the chosen point. For example, position 10, 1.5 s later, speed 7 gives 20.5.
        return (float)(positions[speedPointIndex] + (time - playbackTimes[speedPointIndex]).ScaleBy(speeds[speedPointIndex]).TotalSeconds);
    }

    public float GetPosition(System.TimeSpan time) {
        int matchedIndex = GetSpeedPointIndexForTime(time);

        return GetPositionForPlaybackTimePoint(time, matchedIndex);
    }

    public double GetSpeed(System.TimeSpan time) {
        int matchedIndex = GetSpeedPointIndexForTime(time);
        return speeds[matchedIndex];
    }

    public TimeSpan GetPlaybackTimeForPosition(float position) {
        // Requires positions to be ascending, which holds only while all speeds are positive.
        int binarySearchResult = System.Array.BinarySearch(positions, position);
        int matchedIndex = GetNonNegativePriorElementIndex(binarySearchResult);

        var deltaPosition = position - positions[matchedIndex];
        var timeAtPreviousIndex = playbackTimes[matchedIndex];
        return timeAtPreviousIndex + (deltaPosition / speeds[matchedIndex]).SecondsToTimeSpan();
    }

    /// <summary>
    /// The binary search returns the index of the element which is closest
    /// equal or less than the search position by returning the complement
    /// of the last higher element index. For example, time 2.0 in array
    /// [0.1,1.9,2.1,2.2] returns -3 because ~-3 = 2.
    /// In case the complement of the binary search is negative meaning there
    /// is no match at all the binary search position is converted
    /// to a match at first element position
    /// </summary>
    private static int GetNonNegativePriorElementIndex(int binarySearchResult) {
        if (binarySearchResult < 0) {
            // Values before the first element clamp to index 0 and extrapolate backwards from the
            // first point. For example, -1 becomes max(0 - 1, 0) = 0.
            binarySearchResult = Math.Max(~binarySearchResult - 1, 0);
        }

        return binarySearchResult;
    }
}
