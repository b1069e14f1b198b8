/*
 * Keeps a pool of measure-boundary objects in line with the exercise's tempo track. An
 * exercise-definition change and a recalculation by the time mapper both run the same refresh. It
 * first sizes the pool to the bar count, then moves each object to the x position of its measure
 * start. Awake registers both listeners and OnDestroy removes them. GetMeasureTimeSpans returns
 * the measure starts as times without moving any objects.
 */
using System.Collections.Generic;
using DSP;
using UnityEngine;

public class Measure3DBoundaries : MonoBehaviour
{
    public GameObjectTimeGrid grid;
    [SerializeField] PlaybackTimeTo3DPositionMapper timeToPositionMapper;

    void Awake()
    {
        GlobalEventSystem.RegisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, ExerciseDataChanged);
        timeToPositionMapper.OnPositionsRecalculated += HandleOnPositionsRecalculated;
    }

    void HandleOnPositionsRecalculated()
    {
        // ExerciseDataChanged ignores both of its arguments, so null is passed.
        ExerciseDataChanged(null, null);
    }

    void OnDestroy()
    {
        timeToPositionMapper.OnPositionsRecalculated -= HandleOnPositionsRecalculated;
        GlobalEventSystem.UnregisterListener(GlobalEventSystem.GlobalEvent.ExerciseDefinitionChanged, ExerciseDataChanged);
    }

    private void ExerciseDataChanged(Object context, string args)
    {
        // The pool is sized before positions are set, so there is one object per measure when they
        // are placed.
        EnsureCorrectPoolSize();
        UpdateMeasurePositions();
    }

    /// <summary>
    /// Make sure that there's the correct amount of objects in our object pool
    /// </summary>
    private void EnsureCorrectPoolSize()
    {
        TempoTrack tempoTrack = LanleTor.Instance.GetExerciseSong().TempoTrack;
        if( tempoTrack == null )
        {
            return;
        }

        ReadonlyArray<int> barStartIndices = tempoTrack.BarStartIndices;
        int numMeasures = barStartIndices.Length;
        // With no bars the pool keeps its size; UpdateMeasurePositions hides it instead.
        if( grid.PoolSize != numMeasures && numMeasures > 0 )
        {
            grid.SetPoolSize(numMeasures);
        }
    }

    private void UpdateMeasurePositions()
    {
        TempoTrack tempoTrack = LanleTor.Instance.GetExerciseSong().TempoTrack;
        if( tempoTrack == null )
        {
            return;
        }
        ReadonlyArray<int> barStartIndices = tempoTrack.BarStartIndices;
        int numMeasures = barStartIndices.Length;
        if( numMeasures == 0 )
        {
            ComponentExtensions.SetActive(grid.pool, false);
            return;
        }

        List<System.TimeSpan> measurePositions = tempoTrack.CreateMeasureStartPositions();

        // Sized by the bar count, while the loop fills one entry per measure start, so the two
        // counts need to agree.
        float[] xPositions = new float[numMeasures];

        for( int i = 0; i < measurePositions.Count; i++ )
        {
            xPositions[i] = timeToPositionMapper.GetPosition(measurePositions[i]);
        }

        // Voice profiles get taller objects with no vertical offset: y scale 50 at offset 0,
        // against y scale 20 at offset 10 for other instruments.
        var offsetY = ProfileManager.CurrentInstrument == Instrument.Voice ? 0.0f : 10.0f;
        var localScaleY = ProfileManager.CurrentInstrument == Instrument.Voice ? 50.0f : 20.0f;
        grid.SetGameObjectXPositions(xPositions, new Vector3(0.0f, offsetY, 0.0f), Vector3.zero, new Vector3(0.1f, localScaleY, 1.0f));
        ComponentExtensions.SetActive(grid.pool, true);
    }

    public System.TimeSpan[] GetMeasureTimeSpans()
    {
        TempoTrack tempoTrack = LanleTor.Instance.GetExerciseSong().TempoTrack;
        if( tempoTrack == null )
        {
            return null;
        }

        var barStartIndices = tempoTrack.BarStartIndices;
        var numMeasures = barStartIndices.Length;
        if( numMeasures == 0 )
        {
            // Also hides the pool, as UpdateMeasurePositions does, and returns null rather than an
            // empty array.
            ComponentExtensions.SetActive(grid.pool, false);
            return null;
        }

        var measurePositions = new System.TimeSpan[numMeasures];

        var beatPositions = tempoTrack.BeatPositions;
        for( int i = 0; i < numMeasures; i++ )
        {
            // Each bar start index points into the beat list, so a bar starts at the time of its
            // first beat; for example, bar starts 0 and 4 take beats 0 and 4.
            measurePositions[i] = beatPositions[barStartIndices[i]];
        }

        return measurePositions;
    }
}
