/*
 * Builds a linear time-to-width mapping for the voice view, sized so that two or three bars of the
 * median measure length fill the camera's visible width. Initialize subscribes to the exercise
 * data and then immediately runs CreateMapping, which reads exerciseData, so the source must have
 * emitted by the time Subscribe returns. CreateMapping measures the visible width at the camera
 * distance and takes the median duration of measures that contain an event start. It then picks
 * the bar count from event density and hands the resulting units per second to
 * CreateDefaultLinearMapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

// ReSharper disable once InconsistentNaming
public class PlaybackTimeTo3DVoicePositionMapper : PlaybackTimeTo3DPositionMapper
{
    private const int DefaultNumDisplayedBars = 3;
    [SerializeField] private Camera mgpmCamera;
    [SerializeField] private MGP3DCameraRotator mgpm3DCameraRotator;
    private ExerciseData exerciseData;
    private TempoTrack tempoTrack;
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    [Inject]
    public void Initialize(UniRx.IObservable<ExerciseData> exerciseDataSource, TempoTrack newTempoTrack)
    {
        subscriptions.Add(exerciseDataSource.Subscribe(data => exerciseData = data));
        tempoTrack = newTempoTrack;
        CreateMapping();
    }

    private void CreateMapping()
    {
        float screenWorldWidth = GetScreenWorldWidth();
        float measureMedianDuration = GetMeasureMedianDuration();
        int bestBarCount = EstimateOptimalNumberOfBars(measureMedianDuration, screenWorldWidth);
        float pixelsPerSecond = GetOneSecondInWidth(screenWorldWidth, measureMedianDuration, bestBarCount);
        CreateDefaultLinearMapping(pixelsPerSecond);
    }

    private float GetScreenWorldWidth()
    {
        Vector3 leftPoint = mgpmCamera.ViewportToWorldPoint(new Vector3(0, 0, GetCameraDistance()));
        // Width is the x distance between the left and right viewport edges projected at the
        // camera's distance, so it changes with that distance.
        float width = Math.Abs(mgpmCamera.ViewportToWorldPoint(new Vector3(1, 0, GetCameraDistance())).x - leftPoint.x);
        return width;
    }

    private float GetCameraDistance()
    {
        return mgpm3DCameraRotator.CameraDistance;
    }

    private float GetMeasureMedianDuration()
    {
        TimeSpan[] measureStartPositions = tempoTrack.CreateMeasureStartPositions().ToArray();
        var measureDurations = new List<double>();

        for (int i = 1; i < measureStartPositions.Length; i++)
        {
            // Skips measures starting at or before 0 s, measures with no event start, and
            // non-positive gaps; e.g. starts 0, 2, 4, 6 with one event at 3 s leave a single
            // duration of 2 s.
            if (measureStartPositions[i - 1].TotalSeconds > 0)
            {
                bool doEventsStartBetweenTimeSpans =
                    DoEventsStartBetweenTimeSpans(measureStartPositions[i - 1], measureStartPositions[i]);
                if (doEventsStartBetweenTimeSpans)
                {
                    double duration = measureStartPositions[i].TotalSeconds - measureStartPositions[i - 1].TotalSeconds;
                    if (duration > 0)
                    {
                        measureDurations.Add(duration);
                    }
                }
            }
        }

        double measureBarDurationMedian =
            global::ScoreWithAudioAligner.GetMedian<double>(measureDurations.ToArray());

        return (float)measureBarDurationMedian;
    }

    private void OnDestroy()
    {
        // Clear disposes the exerciseData subscription when the object is destroyed.
        subscriptions.Clear();
    }

    // ReSharper disable once UnusedMember.Local
    private float[] CalculateLinearCameraMovementPositions(float unitsPerSecond = 6.0f)
    {
        int barStartIndex;
        ReadonlyArray <int> barStartIndices = tempoTrack.BarStartIndices;
        barStartIndex = barStartIndices.Length;
        float[] positions = new float[barStartIndex];
        TimeSpan[] measureStartPositions = tempoTrack.CreateMeasureStartPositions().ToArray();

        for (int i = 0; i < barStartIndex; i++)
        {
            // One x per bar: the measure start in seconds times unitsPerSecond; e.g. a measure at
            // 2 s with the default 6 gives 12.
            positions[i] = (float)measureStartPositions[i].TotalSeconds * unitsPerSecond;
        }

        return positions;
    }

    private int EstimateOptimalNumberOfBars(float measureDuration, float screenWidth)
    {
        int barStartIndex;
        ReadonlyArray <int> barStartIndices = tempoTrack.BarStartIndices;
        barStartIndex = barStartIndices.Length;
        const float MaxNotesPerSecondForSingleNote = 3.5f;
        float[] idealMeasureCameraPositionInBars = new float[barStartIndex];
        TimeSpan[] measureStartPositions = tempoTrack.CreateMeasureStartPositions().ToArray();

        for (int i = 0; i < barStartIndex; i++)
        {
            idealMeasureCameraPositionInBars[i] = -1.0f;
        }

        int barStartTimeSpanIndex = 0;
        int currentBarEventCount = 0;
        int maxBarEventCount = 0;
        // Counts events per measure as runs of consecutive events with the same index, so each
        // measure's events must arrive together, as start-ordered enumeration gives.
        foreach (ExerciseEvent exerciseEvent in exerciseData.EnumerateEvents())
        {
            TimeSpan eventDuration = exerciseEvent.Time.Duration;
            float notesPerSecond = 1f / (float)eventDuration
                .Max(TimeSpan.FromSeconds(0.01)).TotalSeconds;
            notesPerSecond = Mathf.Min(notesPerSecond, MaxNotesPerSecondForSingleNote);
            int measureStartIndex = 0;
            measureStartIndex = Array.BinarySearch(measureStartPositions, exerciseEvent.Time.Start);
            // A negative BinarySearch result is the complement of the insertion point; the index
            // is then raised by one, so it is never 0 and the first event always starts a new run.
            measureStartIndex = measureStartIndex < 0 ? ~measureStartIndex : measureStartIndex;
            measureStartIndex++;

            if (measureStartIndex == barStartTimeSpanIndex)
            {
                currentBarEventCount++;
            }
            else
            {
                maxBarEventCount = Math.Max(currentBarEventCount, maxBarEventCount);
                currentBarEventCount = 1;
                barStartTimeSpanIndex = measureStartIndex;
            }
        }

        maxBarEventCount = Math.Max(currentBarEventCount, maxBarEventCount);

        const int NumTestBars = DefaultNumDisplayedBars;
        // Density is tested at the default three bars: e.g. a width of 18 and 2 s measures give 3
        // units per second, so a busiest measure of 4 events yields about 1.33, above 1.2, and two
        // bars are chosen.
        float pixelsPerSecond = GetOneSecondInWidth(screenWidth, measureDuration, NumTestBars);
        float mediumSpeedPixelsPerSecond = maxBarEventCount / pixelsPerSecond;

        if (mediumSpeedPixelsPerSecond > 1.2f)
        {
            return 2;
        }

        return 3;
    }

    private float GetOneSecondInWidth(float screenWidth, float measureDuration, int barCount)
    {
        // World units per second: the screen width divided by the time the chosen bars span.
        return screenWidth / (measureDuration * barCount);
    }

    private bool DoEventsStartBetweenTimeSpans(TimeSpan start, TimeSpan end)
    {
        foreach (ExerciseEvent exerciseEvent in exerciseData.EnumerateEvents())
        {
            // Relies on events in start order: the first event at or after start decides, true if
            // it begins no later than end, with both bounds inclusive.
            if (exerciseEvent.Time.Start < start)
            {
                continue;
            }

            if (exerciseEvent.Time.Start > end)
            {
                return false;
            }

            return true;
        }

        return false;
    }
}
