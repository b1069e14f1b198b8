using System;
using UniRx;
using UnityEngine;

public class StageProgress
{
    /// <summary>
    /// At or above this ratio Pause snaps runtime to the full length, and StageData treats the
    /// stage as completed.
    /// </summary>
    public const float MinCompletionForAutoStageSkipping = 0.95f;
    
    /// <summary>
    /// Set only by Resume. Progress starts paused, so Pause reaches the subtraction only after a
    /// Resume has set it.
    /// </summary>
    DateTime? lastPlayTime = null;

    public StageProgress(TimeSpan length, TimeSpan startRuntime) 
    {
        // Create and setup reactive properties
        Length = new ReactiveProperty<TimeSpan>(length);
        Runtime = new ReactiveProperty<TimeSpan>(startRuntime);
        // Ratio of runtime to length clamped to 0..1, e.g. 300 s of 600 s gives 0.5.
        Completion = 
            Runtime
                .CombineLatest<TimeSpan, TimeSpan, float>(Length, (rt, l) => ProgressToPercent(rt.TotalSeconds, l.TotalSeconds))
                .DistinctUntilChanged()
                .ToReadOnlyReactiveProperty();

        // True as soon as any runtime has accumulated, which StageData uses to skip the intro.
        HasRuntime = 
            Runtime
                .Select(rt => rt > TimeSpan.Zero)
                .DistinctUntilChanged()
                .ToReadOnlyReactiveProperty();
            
        // Default to paused if not playing to prevent time mess
        IsPaused = true;
    }

    /// <summary>
    /// Initial state
    /// </summary>
    /// <value><c>true</c> if is paused; otherwise, <c>false</c>.</value>
    public bool IsPaused { get; private set; }

    /// <summary>
    /// Stage identifier
    /// </summary>
    public StageKey Key { get; private set; }

    /// <summary>
    /// Signals if stage has runtime. it can be the case that stage was already played.
    /// </summary>
    public ReadOnlyReactiveProperty<bool> HasRuntime { get; private set; }

    /// <summary>
    /// Signals percentage of stage completion
    /// </summary>
    public ReadOnlyReactiveProperty<float> Completion { get; private set; }

    /// <summary>
    /// Stage length
    /// </summary>
    public  ReactiveProperty<TimeSpan> Length { get; private set; }

    /// <summary>
    /// Elapsed stage runtime
    /// </summary>
    public ReactiveProperty<TimeSpan> Runtime { get; private set; }

    /// <summary>
    /// Delta between last play time and current time
    /// </summary>
    /// <value>The last play (time).</value>
    public TimeSpan LastPlayTimeDelta { get; private set; }

    /// <summary>
    /// Pauses progress timer. Will do nothing if progress is already paused.
    /// </summary>
    /// <param name="forcePause">If set to <c>true</c> all remaining progress time is forcibly consumed. Otherwise progress will only be paused if did not reach defined threshold in completion.</param>
    public void Pause(bool forcePause)
    {
        // If progress is already paused, no need to handle 
        if (IsPaused)
            return;
        
        IsPaused = true;

        // Wall-clock time between Resume and this Pause.
        LastPlayTimeDelta = DateTime.Now - lastPlayTime.Value;
        var runtime = Runtime.Value + LastPlayTimeDelta;
        var completion = ProgressToPercent(runtime.TotalSeconds, Length.Value.TotalSeconds);

        // With a length of 600 s, a runtime of 560 s (0.93) is kept, while 575 s (0.96) is rounded
        // up to 600 s.
        if (forcePause || completion >= MinCompletionForAutoStageSkipping)
        {
            Runtime.Value = Length.Value;
        } else
        {
            Runtime.Value = runtime;
        }
    }

    /// <summary>
    /// Resumes progress timer. Will do nothing if progress is not paused.
    /// </summary>
    public void Resume()
    {
        if (!IsPaused)
            return;

        // Ignored while running, so a second Resume cannot reset the start time and drop elapsed
        // time.
        lastPlayTime = DateTime.Now;
        IsPaused = false;
    }

    static float ProgressToPercent(double time, double target)
    {
        return Mathf.Clamp01((float)(time / target));
    }
}
