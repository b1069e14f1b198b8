/*
 * Common base for level estimators. Once the song and evaluator are ready, it subscribes to each
 * evaluated event, sends successes to OnNoteHit and failures to OnNoteMissed, and tallies hits
 * with their timing ratings for the save state. Subclasses drive Level. The evaluation-reset event
 * calls Reset, which clears the tallies, and Dispose drops both subscriptions.
 */
using System;
using LanleTor;
using Drasaren.WelEvaluator;
using UniRx;

public abstract class LevelEstimator : IDisposable
{
    protected float level;
    private IDisposable eventEvaluatedSubscription;
    /// <summary>
    /// Hits counted while a section is current; the numerator of the hit fraction in GetSaveState.
    /// </summary>
    private int evaluatedEventCount;
    /// <summary>
    /// Sum of the timing ratings of the counted hits.
    /// </summary>
    private float maxPossiblePointRate;
    protected abstract void OnNoteMissed(ExerciseSong song, EventSuccessAndTiming successAndTiming);

    protected LevelEstimator()
    {
        Global.Subscribe(Global.GlobalEvent.ExerciseEvaluationReset, new Global.GlobalEventHandler(Reset));
        ExerciseSong.DoWithSongAndEvaluatorWhenInitialized(OnSongAndEvaluatorReady);
    }

    public float Level
    {
        get
        {
            return level;
        }
        protected set
        {
            // Raises LevelChanged on every set, even when the value is unchanged.
            level = value;
            if (LevelChanged != null)
            {
                LevelChanged(this, EventArgs.Empty);
            }
        }
    }

    public bool Skipped { get; set; }

    public event EventHandler LevelChanged;

    public virtual void Dispose()
    {
        Global.Unsubscribe(Global.GlobalEvent.ExerciseEvaluationReset, new Global.GlobalEventHandler(Reset));
        DisposeObservables();
    }

    private void OnSongAndEvaluatorReady(ExerciseSong song, WelEvaluator evaluator)
    {
        // Drops any earlier subscription so a re-initialized evaluator does not deliver each event
        // twice.
        DisposeObservables();
        eventEvaluatedSubscription = evaluator.EventEvaluated.Subscribe(OnEventEvaluated);
    }

    private void OnEventEvaluated(EventSuccessAndTiming successAndTiming)
    {
        ExerciseSong exerciseSong = SongPlayer.GetExerciseSong();
        if (successAndTiming.Success)
        {
            OnNoteHit(exerciseSong, successAndTiming);
            return;
        }
        OnNoteMissed(exerciseSong, successAndTiming);
    }

    protected virtual void OnNoteHit(ExerciseSong song, EventSuccessAndTiming successAndTiming)
    {
        if (!song.GetCurrentSection()
            .HasValue)
        {
            return;
        }
        TEDTimingEnum timingByTimingOffset = song.GetTiming(successAndTiming.TimingOffset.Value, successAndTiming.Event.Type);
        evaluatedEventCount++;
        maxPossiblePointRate += GetRatingForTimingEnum(timingByTimingOffset);
    }

    protected virtual void Reset(UnityEngine.Object sender = null, string reason = null)
    {
        evaluatedEventCount = 0;
        maxPossiblePointRate = 0f;
    }

    private void DisposeObservables()
    {
        Disposable.SafeDispose(ref eventEvaluatedSubscription);
    }

    /// <summary>
    /// Perfect scores 1, BitEarly and BitLate 0.85, Early and Late 0.7, and any other timing 0.
    /// </summary>
    protected static float GetRatingForTimingEnum(TEDTimingEnum timingEnum)
    {
        switch (timingEnum)
        {
            case TEDTimingEnum.Perfect:
                return 1f;
            case TEDTimingEnum.Early:
            case TEDTimingEnum.Late:
                return 0.7f;
            case TEDTimingEnum.BitEarly:
            case TEDTimingEnum.BitLate:
                return 0.85f;
            default:
                return 0f;
        }
    }

    public void Load(float level)
    {
        int exerciseEventCount = SongPlayer.GetExerciseSong().GetExerciseEventCount();
        Level = level;
        // Setting both tallies to the exercise event count makes GetSaveState report a hit
        // fraction of 1 and an average rating of 1.
        evaluatedEventCount = exerciseEventCount;
        maxPossiblePointRate = exerciseEventCount;
        Skipped = false;
    }

    public LevelEstimatorSaveState GetSaveState()
    {
        int exerciseEventCount = SongPlayer.GetExerciseSong().GetExerciseEventCount();
        float num = evaluatedEventCount / (float)exerciseEventCount;
        // Reduces to the average rating per counted hit. For example, 100 events and 50 hits rated
        // 42.5 in total give 0.5, and 42.5/100/0.5 = 0.85. With no hits it is 0.
        float num2 = (num > 0f) ? (maxPossiblePointRate / exerciseEventCount / num) : 0f;
        return new LevelEstimatorSaveState(Level, num2, num, Skipped);
    }
}
