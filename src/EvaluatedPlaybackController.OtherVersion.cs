/*
 * Extends playback so that microphone input is scored while the backing track plays. Initialize
 * creates the ExerciseSong once and gives it its own BackingTrackPlayer, stored in the base field
 * so that base pause, seek and restart drive it. On the first playback start the class sets the
 * audio source, converts the chord chart into an exercise, loads it and requests mic recording.
 * ChangeState requests microphone access before leaving Unloaded. Pause, Restart and Seek keep
 * evaluation paused or reset in step with the base playback.
 */
using System;
using System.Collections.Generic;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Playback that also scores microphone input through the shared evaluator from LanleTor.
/// </summary>
public class EvaluatedPlaybackController : PlaybackController
{
    private ExerciseSong exerciseSong;
    private bool exerciseLoadedToEvaluator;
    private bool backingTrackSourceSet;
    private IDisposable recordingHandle;
    private MicSignalFeeder micSignalRef;

    private DiContainer diContainer;
    private MicrophoneAccess microphoneAccess;

    [Inject]
    public void InitializeDiContainer(DiContainer container, MicSignalFeeder micSignalFeeder, MicrophoneAccess microphone)
    {
        this.diContainer = container;
        this.micSignalRef = micSignalFeeder;
        this.microphoneAccess = microphone;
    }

    public override void Initialize(SongAndScore songAndScoreData, MusicScoreTimeGrid grid, List<ChordChart.SongPartData> songParts, PlaytimeConsumer consumer, RevenueController revenue)
    {
        base.Initialize(songAndScoreData, grid, songParts, consumer, revenue);
        if (this.exerciseSong == null)
        {
            // Zenject adds the component to this object and injects its dependencies.
            this.exerciseSong = this.diContainer.InstantiateComponent<ExerciseSong>(base.gameObject);
            this.backingTrackPlayer = this.exerciseSong.gameObject.AddComponent<BackingTrackPlayer>();
            this.exerciseSong.backingTrackPlayer = this.backingTrackPlayer;
            this.exerciseLoadedToEvaluator = false;
            this.backingTrackSourceSet = false;

            LanleTor.Instance.GetExerciseSong();
        }
        // Evaluation stays paused until StartAudioPlayback decides otherwise.
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = true;
    }
    public WelEvaluator GetWelEvaluator()
    {
        return this.exerciseSong.GetWelEvaluator();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Un-pauses evaluation on the shared exercise song and releases the recording handle.
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = false;
        Disposable.SafeDispose(ref this.recordingHandle);
    }

    public override void ChangeState(PlaybackState state)
    {
        if (this.AudioState.Value == PlaybackController.PlaybackState.Unloaded)
        {
            // The base state change happens only after the access request emits.
            this.microphoneAccess.RequestAccess(false).Subscribe(unit => base.ChangeState(state));
        }
        else
        {
            base.ChangeState(state);
        }
    }

    protected override void StartAudioPlayback()
    {
        // The base StartAudioPlayback isn't called here, so this flag replaces its lazy setup.
        // startTime carries any Seek made before playback began.
        if (!this.backingTrackSourceSet)
        {
            this.backingTrackPlayer.SetAudioSource(this.backingTrack, false);
            this.backingTrackPlayer.SeekPlaybackPosition(this.startTime, true, false);
            this.backingTrackSourceSet = true;
        }

        // The chart is converted and loaded only once per controller, on the first play.
        if (!this.exerciseLoadedToEvaluator)
        {
            ExerciseData exercise = ChordChartToExercise.Convert(this.songPartsData,
                                                      this.songAndScore.Score,
                                                      this.songAndScore.ExerciseTrackId,
                                                      this.timeGrid,
                                                      this.songAndScore.AlignmentMetaDataInfo,
                                                      this.GetWelEvaluator().SelectedInstrument,
                                                      AppSettings.Instance.ChordChartEvaluationMode);
            this.exerciseSong.LoadExercise(exercise);
            this.exerciseSong.GetWelEvaluator().SetOpenStringMidiNotes(exercise.TuningNotes, -1);
            this.exerciseSong.ApplyTimingThresholdsBasedOnSongLevel(1);

            this.exerciseSong.UpdateSongPlaybackRange(false);
            this.exerciseSong.ResetExerciseEvaluation();
            this.exerciseLoadedToEvaluator = true;
        }

        // Recording is requested once, after an exercise has been loaded.
        if (this.recordingHandle == null && this.exerciseLoadedToEvaluator)
        {
            this.recordingHandle = this.micSignalRef.RequestRecording();
        }

        // In WaitForUser mode evaluation stays paused while the song plays.
        this.exerciseSong.GetWelEvaluator().PauseEvaluation = AppSettings.Instance.ChordChartEvaluationMode == ChordChartEvaluationMode.WaitForUser;
        this.exerciseSong.Play(true);
    }

    protected override void Pause()
    {
        base.Pause();
        this.exerciseSong.GetWelEvaluator().PauseEvaluation = true;
        GC.Collect();
    }

    public override void Restart()
    {
        base.Restart();
        this.exerciseSong.ResetPlaybackPosition();
        this.exerciseSong.ResetExerciseEvaluation();
    }

    public override void Seek(int measure, int beat, int beatUnit)
    {
        base.Seek(measure, beat, beatUnit);
        // Evaluation restarts from the new position after a seek.
        this.exerciseSong.ResetExerciseEvaluation();
    }
}
