using System;
using System.Collections.Generic;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The evaluation side of the song: while its audio track plays, what the player plays is taken in
/// and the evaluator decides each event up to it. The microphone's samples (the MicSignalFeeder
/// hands them over on its own thread) are analysed into the evaluator's frames, the MIDI keys
/// pressed (MidiInputFeeder) become its presses; each is stamped in song time from the DSP time it
/// was captured at, through the track's SongStartTime and speed. Which of the two the evaluator
/// takes follows the user's input type (MIDI when a MIDI device is there, else the microphone).
/// </summary>
public partial class ExerciseSong
{
    private struct CapturedSamples
    {
        public float[] Samples;
        /// <summary>The DSP time of the last sample.</summary>
        public DSPTime End;
    }

    private readonly Queue<CapturedSamples> capturedSamples = new Queue<CapturedSamples>();
    private MicFrameAnalyser micAnalyser;
    private IDisposable micSink;
    private IDisposable inputTypeSubscription;
    private bool listeningToMidi;
    /// <summary>The song time of the newest analysed microphone frame; null until one came after the (re)start.</summary>
    private TimeSpan? newestFrameTime;

    /// <summary>The user's input type, as the app tells it (injected before the evaluator is made in Awake).</summary>
    private UserInputType userInputType = UserInputType.None;

    [Inject]
    public void ListenToInputType(IObservable<UserInputType> userInputTypes)
    {
        inputTypeSubscription = userInputTypes.Subscribe(type => userInputType = type);
    }

    private void Update()
    {
        ExerciseAudioTrack track = exerciseAudioTrack;
        if (track == null || track.PlaybackState == PlaybackState.NotLoaded)
        {
            ListenOutsideSong();
            return;
        }
        if (exercise == null || (track.PlaybackState != PlaybackState.Playing && track.PlaybackState != PlaybackState.PausedForPhrase))
        {
            DropCapturedInput();
            return;
        }
        ListenToInput();
        welEvaluator.InputType = userInputType == UserInputType.MIDI ? UserInputType.MIDI : UserInputType.Audio;

        TimeSpan evaluateUntil;
        if (welEvaluator.InputType == UserInputType.MIDI)
        {
            evaluateUntil = track.CurrentPlaybackPosition;
        }
        else
        {
            AnalyseCapturedSamples(track);
            if (!newestFrameTime.HasValue)
                return;
            evaluateUntil = newestFrameTime.Value;
        }
        EvaluateUntil(evaluateUntil);
    }

    /// <summary>
    /// Outside a song (no track loaded) the microphone still goes to the evaluator while a page
    /// records it (a voice minigame waiting for a sung note, a trainer following the voice): its
    /// frames are stamped on the DSP clock and the evaluator waits for its active notes.
    /// </summary>
    private void ListenOutsideSong()
    {
        ListenToInput();
        welEvaluator.InputType = UserInputType.Audio;
        TimeSpan? newestBefore = newestFrameTime;
        AnalyseCapturedSamples(null);
        if (newestFrameTime.HasValue && newestFrameTime != newestBefore)
            welEvaluator.Evaluate(newestFrameTime.Value, EvaluationMode.waitForNote);
    }

    /// <summary>Song time heard at a DSP time: the playback started at the track's SongStartTime, at its speed (outside a song, the DSP clock).</summary>
    private TimeSpan SongTimeAt(ExerciseAudioTrack track, DSPTime time)
    {
        return track == null ? time - default(DSPTime) : (time - track.SongStartTime).ScaleBy(track.PlaybackSpeed);
    }

    private void ListenToInput()
    {
        if (micSink == null)
        {
            var feeder = LanleTor.Instance.GetFeeder();
            if (feeder != null)
            {
                micAnalyser = new MicFrameAnalyser(welEvaluator);
                micSink = feeder.AddAudioSignalSink(OnMicrophoneSamples);
            }
        }
        if (!listeningToMidi && MidiInputFeeder.Instance != null)
        {
            MidiInputFeeder.Instance.NewMidiEvent += OnMidiEvent;
            listeningToMidi = true;
        }
    }

    /// <summary>On the feeder's thread: the samples are copied (the feeder reuses its buffer) for the main thread.</summary>
    private void OnMicrophoneSamples(ArraySlice samples, DSPTime timestamp)
    {
        var copy = new float[samples.Count];
        Array.Copy(samples.Data, samples.Offset, copy, 0, samples.Count);
        lock (capturedSamples)
        {
            capturedSamples.Enqueue(new CapturedSamples { Samples = copy, End = timestamp });
        }
    }

    private void AnalyseCapturedSamples(ExerciseAudioTrack track)
    {
        while (true)
        {
            CapturedSamples chunk;
            lock (capturedSamples)
            {
                if (capturedSamples.Count == 0)
                    return;
                chunk = capturedSamples.Dequeue();
            }
            double sampleRate = welEvaluator.sampleRate;
            micAnalyser.Analyse(new ArraySlice(chunk.Samples), (frame, lastSample) =>
            {
                DSPTime hopEnd = chunk.End - TimeSpan.FromSeconds((chunk.Samples.Length - 1 - lastSample) / sampleRate);
                frame.timeStamp = SongTimeAt(track, hopEnd - micAnalyser.Delay) - welEvaluator.CurrentLatencyCompensation;
                welEvaluator.AddEvaluationFrame(frame, exerciseStepMode || track == null ? EvaluationMode.waitForNote : EvaluationMode.performingExercise);
                newestFrameTime = frame.timeStamp;
            });
        }
    }

    private void OnMidiEvent(NativeMidiEvent midiEvent)
    {
        ExerciseAudioTrack track = exerciseAudioTrack;
        // A note-off comes as velocity 0; only presses are played notes.
        if (track == null || midiEvent.Velocity == 0 || (track.PlaybackState != PlaybackState.Playing && track.PlaybackState != PlaybackState.PausedForPhrase))
            return;
        welEvaluator.AddMidiNote(SongTimeAt(track, midiEvent.TimeStamp), midiEvent.MidiNote, midiEvent.Velocity);
    }

    /// <summary>
    /// Paused for a phrase, the song stands at the event the evaluator waits for, so that what is
    /// played now is heard at that event.
    /// </summary>
    private void MoveToWaitedEvent(AutoPauseArgs args)
    {
        ExerciseAudioTrack track = exerciseAudioTrack;
        if (track != null && args.Waiting && track.PlaybackState == PlaybackState.PausedForPhrase)
            track.SeekPlaybackPosition(args.Event.Time.Start, true);
    }

    /// <summary>Input captured while the song is not playing (paused, stopped, sought) is not played along with it.</summary>
    private void DropCapturedInput()
    {
        lock (capturedSamples)
        {
            capturedSamples.Clear();
        }
        if (micAnalyser != null)
            micAnalyser.Restart();
        newestFrameTime = null;
    }

    private void StopListeningToInput()
    {
        Disposable.SafeDispose(ref micSink);
        Disposable.SafeDispose(ref inputTypeSubscription);
        if (listeningToMidi && MidiInputFeeder.Instance != null)
            MidiInputFeeder.Instance.NewMidiEvent -= OnMidiEvent;
        listeningToMidi = false;
    }
}
