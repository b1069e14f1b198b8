/*
 * Places one measure-line object at the start of each bar and keeps them in step with the tempo
 * track. Start subscribes ExerciseDataChanged to the exercise-definition event and to the mapper's
 * position recalculation. Each run first resizes grid's pool to the bar count, then maps each
 * bar's start beat time to an x position and moves the pooled objects there. OnDestroy removes
 * both handlers.
 */
using UnityEngine;

public class Measure3DBoundaries : MonoBehaviour
{
    public GameObjectTimeGrid grid;
    public PlaybackTimeTo3DPositionMapper timeToPositionMapper;

    void Start()
    {
        DP.AddListener(DP.GlobEvts.ExerciseDefinitionChanged, ExerciseDataChanged);
        timeToPositionMapper.OnPositionsRecalculated += HandleOnPositionsRecalculated;
    }

    private void HandleOnPositionsRecalculated()
    {
        ExerciseDataChanged(null, null);
    }

    void OnDestroy()
    {
        timeToPositionMapper.OnPositionsRecalculated -= HandleOnPositionsRecalculated;
        DP.RemoveListener(DP.GlobEvts.ExerciseDefinitionChanged, ExerciseDataChanged);
    }

    private void ExerciseDataChanged(Object sender, string eventData)
    {
        // Resizing comes first so the pool has one object per bar before positions are set.
        EnsureCorrectPoolSize();
        UpdateMeasurePositions();
    }

    private void EnsureCorrectPoolSize()
    {
        var bt = LanleTor.DataTable.GetInstance().TempoTrack;
        if (bt == null)
            return;
        int[] barIndices = bt.GetBarStartIndices();
        if (barIndices == null)
            return;
        int newPoolSize = barIndices.Length;
        // A zero bar count keeps the old pool size; UpdateMeasurePositions then hides the pool
        // instead.
        if (grid.PoolSize != newPoolSize && newPoolSize > 0)
        {
            grid.SetPoolSize(newPoolSize);
        }
    }

    // Updates 3D positions of measures and shows/hides measure line objects
    private void UpdateMeasurePositions()
    {
        var bt = LanleTor.DataTable.GetInstance().TempoTrack;
        if (bt == null)
            return;
        int[] barIndices = bt.GetBarStartIndices();
        if (barIndices == null)
            return;
        int n = barIndices.Length;
        if (n == 0)
        {
            UnityUtils.SetActive(grid.pool, false);
            return;
        }

        // Get world positions for measures
        float[] xPositions = new float[n];
        System.TimeSpan[] beatPositions = bt.GetBeatPositions();
        for (int i = 0; i < n; ++i)
        {
            // Get world position of bar start
            xPositions[i] = timeToPositionMapper.GetPosition(beatPositions[barIndices[i]]);
        }
        grid.SetGameObjectXPositions(xPositions,
            new Vector3(0, 10, 0), Vector3.zero, new Vector3(0.1f, 20, 1));
        UnityUtils.SetActive(grid.pool, true);
    }
   } 
