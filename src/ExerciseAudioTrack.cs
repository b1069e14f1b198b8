using UnityEngine;
using UniRx;
using System;
using LanleTor;

/// <summary>
/// Adds pause-reason tracking for step mode, loop bounds snapped to the song's tempo track, lead-in
/// seeks and muffling.
/// </summary>
public class ExerciseAudioTrack : BackingTrackPlayer
{
    private ExerciseAudioMuffler muffler;
    private ExerciseSong exerciseSong;
    /// <summary>
    /// More detailed information that tells why we're paused.
    /// </summary>
    private enum ExerciseAudioPauseState
    {
        NotPaused,
        StepModePause,
        ManualPause,
        ManualPauseFromStepMode,
        PhrasePause
    };
    private ExerciseAudioPauseState pauseState = ExerciseAudioPauseState.NotPaused;

    /// <summary>
    /// the ExerciseAudioTrack will notify when it loops
    /// </summary>
    public event Action<TimeSpan> OnExerciseAudioTrackLooped;

    /// <summary>
    /// Gets or sets a value indicating whether the user's recording will sound different from the backing track during playback
    /// setting this to false will sidechain calling playbackSource.SetFilter with the muffler
    /// </summary>
    public bool MufflingEnabled { get; set; }

    private readonly TimeSpan loopTimeOffset = TimeSpan.FromSeconds(4);
    private readonly TimeSpan loopLeadIn = TimeSpan.FromSeconds(2);



    public override PlaybackState PlaybackState
    {
        get
        {
            /// Don't get the playback state from the playbacksource (audio engine) if we used step mode seeking, because in that case the
            /// audio engine is actually playing to let the user sing while interne song hasn't moved.
            /// So we need to estimate that the song is really paused in this state
            var underlyingState = playbackSource != null ? playbackSource.PlaybackState : PlaybackState.NotLoaded;
            // In step mode the engine may be rendering while the song counts as paused, so this
            // pair is reported as Paused.
            if (underlyingState == PlaybackState.PausedForStepMode && pauseState == ExerciseAudioPauseState.StepModePause)
            {
                return PlaybackState.Paused;   // Currently stepping while paused, only one frame will get rendered.
            }
            if (underlyingState == PlaybackState.Paused && pauseState == ExerciseAudioPauseState.PhrasePause)
            {
                return PlaybackState.PausedForPhrase;
            }
            return underlyingState;
        }
    }

    // Returns loopStartTime snapped to the *start* of the nearest bar or beat.
    public override TimeSpan LoopStartTime {
        get { return loopStartTime; }
        set {
            // The start is kept at least loopTimeOffset (4s) before the song end. If it then meets
            // or passes the end, the end moves to start + 4s, snapped.
            loopStartTime = SnapLoopTime(ClampLoopTime(value, TimeSpan.Zero, loopTimeOffset));
            if (loopStartTime >= loopEndTime) loopEndTime = SnapLoopTime(loopStartTime + loopTimeOffset);
            // This fires on every assignment, even one that leaves the values unchanged.
            LoopChanged.OnNext(Unit.Default); ///< push a value to indicate that the section has changed
        }
    }
    // Returns loopEndTime snapped to the *end* of the nearest bar or beat.
    public override TimeSpan LoopEndTime {
        get { return loopEndTime; }
        set {
            // The end is kept at least 4s after the first section's start. If it reaches the
            // start, the start moves to end - 4s, snapped.
            loopEndTime = SnapLoopTime(ClampLoopTime(value, loopTimeOffset, TimeSpan.Zero));
            if (loopEndTime <= loopStartTime) loopStartTime = SnapLoopTime(loopEndTime - loopTimeOffset);
            LoopChanged.OnNext(Unit.Default); ///< push a value to indicate that the section has changed
        }
    }

    public readonly Subject<Unit> LoopChanged = new Subject<Unit>(); ///< a stream of events that tells wether our loop region has changed

    protected override void Awake()
    {
        base.Awake();
        MufflingEnabled = true;
        muffler = gameObject.AddComponent<ExerciseAudioMuffler>();
        Loop = false;
    }

    public void SetExerciseSongForMetaData(ExerciseSong song)
    {
        exerciseSong = song;
        // Reassigning through the setters re-clamps and re-snaps the bounds against the new song's
        // sections and tempo.
        LoopStartTime = LoopStartTime; //refresh
        LoopEndTime = LoopEndTime; //refresh
    }

    protected override void SetSourceWrapper(IPlaybackSource playbackSource)
    {
        // Pause() routes through Pause(false), so a swap during playback leaves pauseState at
        // ManualPause.
        if (PlaybackState == PlaybackState.Playing)
        {
            Pause();
        }
        var oldSource = this.playbackSource;
        // Speed and mute live on the source, so they are read from the old source before it is
        // replaced.
        var oldSpeed = PlaybackSpeed;
        var oldMute = Mute;

        this.playbackSource = playbackSource != null ? playbackSource : new FakePlaybackSource();
        playbackPosFilter = new PlaybackPositionSmoother(this.playbackSource);

        PlaybackSpeed = oldSpeed;
        Mute = oldMute;
        // This reapplies the pitch ratio when the new source time-stretches.
        TransposeSemitones = transposeSemitonesBackingField;

        // The old source is disposed only if it differs from the one just installed.
        if (oldSource != this.playbackSource) DisposeSourceIfApplicable(ref oldSource);
        // This is written to the field directly, so it skips clamping, snapping and LoopChanged.
        loopEndTime = SongLength; // Update loop end time bounds.
    }

    public override void ClearAllAudioData()
    {
        // The source is swapped first, so the old one is disposed before the song reference is
        // released.
        this.SetSourceWrapper(new FakePlaybackSource());
        base.ClearAllAudioData();
    }

    public override void Play(bool smoothFadeIn = false)
    {
        // Avoid getting stuck in a permanent "normal paused" state after "step paused",
        // because PMMs can also play/pause the audio source in practice mode.
        if (pauseState == ExerciseAudioPauseState.ManualPauseFromStepMode)
        {
            // Play only turns a manual pause taken during step mode back into a step pause; audio
            // stays paused.
            pauseState = ExerciseAudioPauseState.StepModePause;
            return;
        }

        if (MufflingEnabled)
        {
            playbackSource.SetFilter(muffler.Filter);
        }
        base.Play(smoothFadeIn);
    }

    public void Pause(bool stepMode)
    {
        /// ManualPauseFromStepMode please.
        if (pauseState == ExerciseAudioPauseState.StepModePause && !stepMode)
        {
            pauseState = ExerciseAudioPauseState.ManualPauseFromStepMode;
        }
        else
        {
            pauseState = stepMode ? ExerciseAudioPauseState.StepModePause : ExerciseAudioPauseState.ManualPause;
        }
        base.Pause();
    }

    public override void Pause()
    {
        Pause(false);
    }

    /// <summary>
    /// Pauses the backing track while the player goes through a phrase at their own pace: the song
    /// counts as PausedForPhrase and is still listened to. false plays it on.
    /// </summary>
    public void PauseForPhrase(bool pause)
    {
        if (!pause)
        {
            Play();
            return;
        }
        base.Pause();
        pauseState = ExerciseAudioPauseState.PhrasePause;
    }

    public void SeekPlaybackPosition(TimeSpan playbackPosition, bool canBePaused, bool resetExerciseEvaluation)
    {
        SeekPlaybackPosition(playbackPosition, canBePaused);
        if (exerciseSong != null && resetExerciseEvaluation)
        {
            exerciseSong.ResetExerciseEvaluation();
        }
    }

    public override void SeekPlaybackPosition(TimeSpan playbackPosition, bool canBePaused)
    {
        base.SeekPlaybackPosition(playbackPosition, canBePaused);
        // Seeking turns any step-mode pause into a plain manual pause.
        if (pauseState == ExerciseAudioPauseState.ManualPauseFromStepMode || 
            pauseState == ExerciseAudioPauseState.StepModePause)
        {
            pauseState = ExerciseAudioPauseState.ManualPause; // Legit "manual" pause only if we have seeked.
        }
    }
    
    /// <summary>Seconds the MIDI transport's skip buttons move playback by.</summary>
    private static readonly TimeSpan SkipStep = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Moves playback SkipStep back, not before the loop start (the MIDI transport's rewind in
    /// practice mode); the evaluation restarts from there.
    /// </summary>
    public void SkipBackward()
    {
        var target = CurrentPlaybackPosition - SkipStep;
        SeekPlaybackPosition(target < LoopStartTime ? LoopStartTime : target, true, true);
    }

    /// <summary>
    /// Moves playback SkipStep forward, not past the loop end (the MIDI transport's fast forward
    /// in practice mode); the evaluation restarts from there.
    /// </summary>
    public void SkipForward()
    {
        var target = CurrentPlaybackPosition + SkipStep;
        SeekPlaybackPosition(target > LoopEndTime ? LoopEndTime : target, true, true);
    }

    protected override void OnLoopEndReached()
    {
        TimeSpan leadInPosition;
        // Lead-in depends on the mode: one measure before the start in practice mode, exactly the
        // start with PracticeModeImprovements, and otherwise 2s earlier. The result never goes
        // below zero; a start at 1s gives 0.
        if (PracticeModeManager.Enabled)
        {
            /// When practice mode is ON, the lead in is the length of 1 measure.
            var msPerMeasure = PracticeModeManager.GetMillisecondsPerMeasure(loopStartTime);
            leadInPosition = (loopStartTime - msPerMeasure).ClampToPositive();
        }
        else if (DSP.GameParameters.Instance.PracticeModeImprovements)
        {
            leadInPosition = loopStartTime;
        }
        else
        {
            leadInPosition = (loopStartTime - loopLeadIn).ClampToPositive();
        }
        // Each loop pass also resets the exercise evaluation when a song is set.
        SeekPlaybackPosition(leadInPosition, true, true);

        if (OnExerciseAudioTrackLooped != null) OnExerciseAudioTrackLooped(leadInPosition);
    }

    protected override void OnPlaybackStateChanged()
    {
        base.OnPlaybackStateChanged();
        // Any transition to Playing clears the pause reason.
        if (PlaybackState == PlaybackState.Playing)
        {
            pauseState = ExerciseAudioPauseState.NotPaused;
        }
    }

    private TimeSpan ClampLoopTime(TimeSpan time, TimeSpan leftMargin, TimeSpan rightMargin)
    {
        // Without a song or with no sections, times pass through unclamped.
        if (exerciseSong == null || exerciseSong.GetSectionsCount() == 0)
        {
            return time;
        }
        var songStart = exerciseSong.GetSectionsRange().Start;
        var songEnd = exerciseSong.PlaybackRange.End;
        // The range runs from the first section's start to the playback end, shrunk by the
        // margins. For example, sections at 0s to 60s with a left margin of 4s give [4s, 60s].
        return time.Clamp(songStart + leftMargin, songEnd - rightMargin);
    }

    /// Returns a new "snapped" time on the nearest measure start or beat
    private TimeSpan SnapLoopTime(TimeSpan time)
    {
        TempoTrack tempTrack = (exerciseSong != null) ? exerciseSong.TempoTrack : null;
        if (tempTrack == null)
        {
            return time; // return the original time
        }

        if (PracticeModeManager.Enabled)
        {
            // Snap on measure start when in Practice mode.
            return tempTrack.FindNearestAtMeasureStartTime(time);
        }

        // Else return Nearest beat.
        var newTime = DSP.GameParameters.Instance.PracticeModeImprovements
            ? tempTrack.FindNearestBeat(time)
            : tempTrack.FindNearestAtMeasureStartTime(time);
        // Snapping can land outside the song range, so the result is clamped again without
        // margins.
        return ClampLoopTime(newTime, TimeSpan.Zero, TimeSpan.Zero);
    }

}
