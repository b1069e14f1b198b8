using System;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The song being played as an exercise: a component made by the container or the DSP side. The
/// start hands the first one two values (v1, v2) that it keeps. The ProjectContext gives it, and
/// only it, the writer side of the user's input type: while this song needs the microphone it can
/// push MICROPHONE there, which then wins over MIDI for as long as some input is active.
/// </summary>
public partial class ExerciseSong : MonoBehaviour
{
    public float v1;
    public float v2;

    private IObserver<UserInputType> userInputTypeOverride;

    [Inject]
    public void Construct(IObserver<UserInputType> userInputTypeOverride)
    {
        this.userInputTypeOverride = userInputTypeOverride;
    }

    /// <summary>The song whose evaluator is ready, and those waiting for one.</summary>
    private static ExerciseSong initializedSong;
    private static event Action<ExerciseSong, WelEvaluator> songAndEvaluatorInitialized;

    private WelEvaluator welEvaluator;
    private ExerciseData exercise;
    private bool exerciseStepMode;
    private TimeSpan evaluatedSongTime;

    /// <summary>
    /// Runs the action with the song and its evaluator: now if they are ready, otherwise once
    /// they are.
    /// </summary>
    public static void DoWithSongAndEvaluatorWhenInitialized(Action<ExerciseSong, WelEvaluator> action)
    {
        if (initializedSong != null)
        {
            action(initializedSong, initializedSong.welEvaluator);
            return;
        }
        songAndEvaluatorInitialized += action;
    }

    private void Awake()
    {
        welEvaluator = new WelEvaluator(AudioEngine.SampleRate);
        welEvaluator.WaitingForEventChanged.Subscribe(MoveToWaitedEvent);
        initializedSong = this;
        var waiting = songAndEvaluatorInitialized;
        songAndEvaluatorInitialized = null;
        if (waiting != null)
        {
            waiting(this, welEvaluator);
        }
    }

    private void OnDestroy()
    {
        if (initializedSong == this)
        {
            initializedSong = null;
        }
        StopListeningToInput();
        welEvaluator.Dispose();
    }

    public WelEvaluator GetWelEvaluator()
    {
        return welEvaluator;
    }

    /// <summary>The evaluator of the sung notes, the one this song's evaluator hears a singer with.</summary>
    public VoiceEvaluator GetVoiceEvaluator()
    {
        return welEvaluator.VoiceEvaluator;
    }

    /// <summary>The input the evaluator listens to (microphone or MIDI).</summary>
    public UserInputType InputType
    {
        get { return welEvaluator.InputType; }
    }

    /// <summary>The events of the loaded exercise, in order.</summary>
    /// <summary>The exercise loaded into the song (its events, parts and sections); null before one is loaded.</summary>
    public ExerciseData Exercise
    {
        get { return exercise; }
    }

    public ExerciseEvent this[int eventIndex]
    {
        get { return exercise[eventIndex]; }
    }

    /// <summary>Whether the event is shown as a chord (a named chord on more than one string).</summary>
    public bool ShouldUseChord(int eventIndex)
    {
        return this[eventIndex].ShouldDisplayAsChord();
    }

    public int GetExerciseEventCount()
    {
        return exercise == null ? 0 : exercise.ReadOnlyEvents.Count;
    }

    public bool IsValidEventIndex(int eventIndex)
    {
        return eventIndex >= 0 && eventIndex < GetExerciseEventCount();
    }

    private readonly BehaviorSubject<ExerciseData> exercises = new BehaviorSubject<ExerciseData>(null);

    /// <summary>The loaded exercise now and each one loaded after it (null when the song forgets it).</summary>
    public IObservable<ExerciseData> Exercises
    {
        get { return exercises; }
    }

    /// <summary>
    /// Hands the exercise's open strings (a capo counted in) and every event to the evaluator, replacing what it had.
    /// </summary>
    public void LoadExercise(ExerciseData exerciseData)
    {
        exercise = exerciseData;
        TempoTrack = exerciseData == null ? null : exerciseData.TempoTrack;
        welEvaluator.clearExercise();
        if (exerciseData != null)
        {
            welEvaluator.SetOpenStringMidiNotes(exerciseData.TuningNotes);
            foreach (var exerciseEvent in exerciseData.ReadOnlyEvents)
            {
                welEvaluator.LoadExercise(exerciseEvent);
            }
        }
        welEvaluator.ebXfeOf();
        exercises.OnNext(exerciseData);
    }

    private ReferenceCounted<Privaren.Analysis.SpectrumFilePreloader> crosstalkData;

    /// <summary>
    /// The crosstalk data (the spectra of the backing track) of the song being played, with which
    /// the playback heard by the microphone is told apart from the player; null when the song has
    /// none. The song keeps its own reference, released when other data is set.
    /// </summary>
    public ReferenceCounted<Privaren.Analysis.SpectrumFilePreloader> CrosstalkData
    {
        get { return crosstalkData; }
    }

    public void SetCrosstalkData(ReferenceCounted<Privaren.Analysis.SpectrumFilePreloader> data)
    {
        ReferenceCounted.Assign(ref crosstalkData, data);
    }

    /// <summary>Forgets the exercise: no events are evaluated until one is loaded again.</summary>
    public void ClearExerciseDefinitions()
    {
        LoadExercise(null);
    }

    /// <summary>The tempo of the loaded exercise; a tool may set another one.</summary>
    public TempoTrack TempoTrack { get; set; }

    /// <summary>The part of the song that plays: the span of its time sections.</summary>
    public TimeRange PlaybackRange { get; private set; }

    private TimeRange? phrasePlaybackRange;

    /// <summary>The part being played now: the phrase range while one is set, else the PlaybackRange.</summary>
    public TimeRange ActivePlaybackRange
    {
        get { return phrasePlaybackRange ?? PlaybackRange; }
    }

    /// <summary>Narrows what is being played to a phrase (or another part of the song).</summary>
    public void UpdatePhrasePlaybackRange(TimeRange range)
    {
        phrasePlaybackRange = range;
    }

    public int GetSectionsCount()
    {
        return exercise == null || exercise.TimeSections == null ? 0 : exercise.TimeSections.Count;
    }

    /// <summary>From the start of the first time section to the end of the last one.</summary>
    public TimeRange GetSectionsRange()
    {
        if (GetSectionsCount() == 0)
        {
            return TimeRange.FromStartAndEnd(TimeSpan.Zero, TimeSpan.Zero);
        }
        var sections = exercise.TimeSections;
        TimeSpan start = exercise.TimeGrid.FromScorePosition(sections[0].FirstMeasureIndex, 0);
        TimeSpan end = exercise.TimeGrid.FromScorePosition(sections[sections.Count - 1].LastMeasureIndex + 1, 0);
        return TimeRange.FromStartAndEnd(start, end);
    }

    /// <summary>
    /// The time section that holds the evaluated song time: null before the first section (or
    /// without sections), the section count once the time is past the last section.
    /// </summary>
    public int? GetCurrentSection()
    {
        int count = GetSectionsCount();
        if (count == 0)
        {
            return null;
        }
        var sections = exercise.TimeSections;
        if (evaluatedSongTime >= GetSectionsRange().End)
        {
            return count;
        }
        int? current = null;
        for (int i = 0; i < count; i++)
        {
            if (exercise.TimeGrid.FromScorePosition(sections[i].FirstMeasureIndex, 0) <= evaluatedSongTime)
            {
                current = i;
            }
        }
        return current;
    }

    /// <summary>
    /// Sets the playback range to the sections of the loaded exercise. The range is always
    /// updated; moving the audio track's loop to it (changeLoopTimes) is left to the caller, which
    /// sets the loop times after this call.
    /// </summary>
    public void UpdateSongPlaybackRange(bool changeLoopTimes)
    {
        PlaybackRange = GetSectionsRange();
        phrasePlaybackRange = null;
    }

    /// <summary>Only the given events are evaluated; null evaluates them all.</summary>
    public void SetEventIdsToEvaluate(int[] eventIds)
    {
        welEvaluator.setActiveEventsForEvaluation(eventIds);
    }

    /// <summary>
    /// Ends the piano finger calibration: the calibration chose which events to evaluate, so every
    /// event is evaluated again.
    /// </summary>
    public void ExitFingerCalibrationMode()
    {
        welEvaluator.setActiveEventsForEvaluation(null);
    }

    /// <summary>Forgets what was evaluated, so every event is played again from the start.</summary>
    public void ResetExerciseEvaluation()
    {
        welEvaluator.ResetEvaluationAndTuning(welEvaluator.GetOpenStringMidiNotes());
        evaluatedSongTime = TimeSpan.Zero;
        welEvaluator.ClearMidiBuffer();
        DropCapturedInput();
    }

    /// <summary>
    /// Starts the evaluation again at the audio track's position: the events from there on are
    /// forgotten, so they are played again. keepEarlierResults leaves the results before the
    /// position as they were (a part played again); otherwise every result is forgotten.
    /// </summary>
    public void ResetExerciseAtPlaybackPosition(bool keepEarlierResults)
    {
        TimeSpan position = GetExerciseAudioTrack().CurrentPlaybackPosition;
        if (keepEarlierResults)
        {
            welEvaluator.ResetEvaluationFrom(position);
            welEvaluator.ClearMidiBuffer();
            DropCapturedInput();
        }
        else
        {
            ResetExerciseEvaluation();
        }
        evaluatedSongTime = position;
    }

    /// <summary>In step mode the song waits at each event until the user plays it.</summary>
    public void SetExerciseStepMode(bool stepMode)
    {
        exerciseStepMode = stepMode;
    }

    public bool GetExerciseStepMode()
    {
        return exerciseStepMode;
    }

    /// <summary>
    /// Easier songs allow more time around each onset: the window is 200 ms at level 1 and narrows
    /// by 10 ms a level down to 100 ms.
    /// </summary>
    public void ApplyTimingThresholdsBasedOnSongLevel(int level)
    {
        int milliseconds = Mathf.Clamp(200 - 10 * (level - 1), 100, 200);
        welEvaluator.evalTimeTolerance = TimeSpan.FromMilliseconds(milliseconds);
    }

    /// <summary>How a timing offset is graded (negative offsets are early).</summary>
    public GradeBitTimings GetTiming(TimeSpan timingOffset, ExerciseEventType eventType)
    {
        return ScoringHandler.GradeTiming(timingOffset);
    }

    /// <summary>Evaluates the input up to the given song time.</summary>
    public void EvaluateUntil(TimeSpan songTime)
    {
        evaluatedSongTime = songTime;
        welEvaluator.Evaluate(songTime, exerciseStepMode ? EvaluationMode.waitForNote : EvaluationMode.performingExercise);
    }

    /// <summary>The last event that has ended by the evaluated song time, or -1.</summary>
    public int GetLastEndedEventIndex()
    {
        int last = -1;
        for (int i = 0; i < GetExerciseEventCount(); i++)
        {
            if (exercise[i].Time.End <= evaluatedSongTime)
            {
                last = i;
            }
        }
        return last;
    }

    /// <summary>The last event that has started by the evaluated song time, or -1.</summary>
    public int GetLastStartedEventIndex()
    {
        int last = -1;
        for (int i = 0; i < GetExerciseEventCount(); i++)
        {
            if (exercise[i].Onset <= evaluatedSongTime)
            {
                last = i;
            }
        }
        return last;
    }

    /// <summary>The first event that starts at or after the evaluated song time, or -1.</summary>
    public int GetNextStartingEventIndex()
    {
        for (int i = 0; i < GetExerciseEventCount(); i++)
        {
            if (exercise[i].Onset >= evaluatedSongTime)
            {
                return i;
            }
        }
        return -1;
    }
}
