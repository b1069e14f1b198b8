using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;
using static TimeExtensions;

/// <summary>
/// Maps the playback time to the 3D position of the passing track, with an extra certain amount of
/// bars. The amount of extra bars will be chosen based on event density.
/// </summary>
public class PlaybackTimeTo3DVoicePositionMapper : PlaybackTimeTo3DPositionMapper, ITimeToPosition<float> {
    private enum EventDensity {
        High, Low
    };

    private ExerciseData exerciseData;
    private TimeSpan[] measureStartTimes;
    private int measureCount;

    private const int HighOptimalBarAmount = 3;
    private const int LowOptimalBarAmount = 3;
    private const int DefaultOptimalBarAmount = 3;


    /// <summary>
    /// Thresholds for events per measure divided by tempo.
    /// </summary>
    private readonly Dictionary<EventDensity, float> eventDensityDict =
        new Dictionary<EventDensity, float>() { { EventDensity.High, 3.4f }, { EventDensity.Low, 2.7f } };

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();


    [Inject]
    public void Initialize(UniRx.IObservable<ExerciseData> exerciseData, TempoTrack tempoTrack) {
        var barStartIndices = tempoTrack.BarStartIndices;
        var beatPositions = tempoTrack.BeatPositions;

        measureCount = barStartIndices.Length;
        measureStartTimes = new TimeSpan[measureCount];

        for (int i = 0; i < measureCount; i++) {
            // Each bar starts at the beat position of its first beat index.
            measureStartTimes[i] = beatPositions[barStartIndices[i]];
        }

        // exerciseData stays null until the observable emits; the methods below enumerate its
        // events.
        subscriptions.Add(exerciseData.Subscribe(ed => this.exerciseData = ed));
    }

    public void OnDestroy() {
        subscriptions.Clear();
    }

    /// <summary>
    /// Calculates a linear camera movement on the x-axis that will be used when two voices have
    /// different enough tempos.
    /// </summary>
    public float[] CalculateLinearCameraMovementPositions(float linearMovementSpeed = 6f) {
        var xPositions = new float[measureCount];

        for (int i = 0; i < measureCount; i++) {
            // For example, a bar starting at 2 s with speed 6 gets x = 12.
            xPositions[i] = (float)measureStartTimes[i].TotalSeconds * linearMovementSpeed;
        }

        return xPositions;
    }

    /// <summary>
    /// Calculates the optimal amount of bars to show in the player based on the tempo, the screen
    /// width and the event densities in the current piece.
    /// </summary>
    public int EstimateOptimalNumberOfBars(float tempo, float screenWidthFromCameraToNotes) {
        int barsToShow;

        float maxSpeed = 3.5f;
        var measureSpeeds = new float[measureCount];

        for (int i = 0; i < measureCount; i++) {
            measureSpeeds[i] = -1f;
        }

        float regularSpeed = maxSpeed;

        int previousMeasureIndex = 0;
        int maximumEventsInOneMeasure = 0;
        int currentMeasureEventCount = 0;

        // and get the duration info
        foreach (var exerciseEvent in exerciseData.EnumerateEvents()) {
            float speedForThisEvent = 1f / (float)TimeExtensions.Max(TimeSpan.FromSeconds(0.01), exerciseEvent.Time.Duration).TotalSeconds;

            // Clamp the per-event speed to a maximum of 3.5
            speedForThisEvent = Mathf.Min(speedForThisEvent, maxSpeed);

            int measureNumber = Array.BinarySearch(measureStartTimes, exerciseEvent.Time.Start);
            measureNumber = (measureNumber < 0) ? ~measureNumber : measureNumber;
            measureNumber++;

            // Events are counted in runs. The count restarts whenever the computed measure number
            // changes.
            if (measureNumber == previousMeasureIndex) {
                currentMeasureEventCount++;
            } else {
                maximumEventsInOneMeasure = Math.Max(currentMeasureEventCount, maximumEventsInOneMeasure);
                currentMeasureEventCount = 1;
                previousMeasureIndex = measureNumber;
            }

            regularSpeed = Mathf.Max(speedForThisEvent, regularSpeed);
        }

        // Closes the last run, which the loop never compares.
        maximumEventsInOneMeasure = Math.Max(currentMeasureEventCount, maximumEventsInOneMeasure);

        // For example, 10 events with tempo 3 gives 3.33, in the band from 2.7 up to but not
        // including 3.4.
        float eventDensity = maximumEventsInOneMeasure / tempo;

        int optimalBarAmount;

        if (eventDensity >= eventDensityDict[EventDensity.High]) {
            optimalBarAmount = HighOptimalBarAmount;
        } else if (eventDensity < eventDensityDict[EventDensity.High] && eventDensity >= eventDensityDict[EventDensity.Low]) {
            optimalBarAmount = LowOptimalBarAmount;
        } else {
            optimalBarAmount = DefaultOptimalBarAmount;
        }

        float oneSecondInWidth = GetOneSecondInWidth(screenWidthFromCameraToNotes, tempo, optimalBarAmount);
        // For example, width 18, tempo 2 and 3 bars give 3, so 6 events gives 2. That is above
        // 1.2, so one bar fewer is shown, never below 1.
        float eventTimeInWidth = maximumEventsInOneMeasure / oneSecondInWidth;

        if (eventTimeInWidth > 1.2f) {
            optimalBarAmount = (optimalBarAmount > 1) ? optimalBarAmount - 1 : 1;
        }

        barsToShow = optimalBarAmount;

        return barsToShow;
    }

    private float GetOneSecondInWidth(float screenWidthFromCameraToNotes, float tempo, int estimatedBarAmount) {
        return screenWidthFromCameraToNotes / (tempo * estimatedBarAmount);
    }

    /// <summary>
    /// Checks if any event starts in the time span.
    /// </summary>
    /// <returns>True if any event start within the times.</returns>
    public bool DoEventsStartBetweenTimeSpans(TimeSpan startTime, TimeSpan endTime) {
        // Only the first event starting at or after startTime decides the result; both bounds are
        // inclusive.
        foreach (var exerciseEvent in exerciseData.EnumerateEvents()) {
            var eventStart = exerciseEvent.Time.Start;

            if (eventStart < startTime) {
                continue;
            }

            if (eventStart > endTime) {
                return false;
            }

            return true;
        }

        return false;
    }
}
