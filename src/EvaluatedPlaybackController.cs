/*
 * Adds live evaluation of microphone input against the chord chart to playback. On the first
 * Initialize it builds its own ExerciseSong through the DI container, hands that song the backing
 * track player the base class drives, and pauses the global evaluator. The first
 * StartAudioPlayback converts the song parts to exercise data, loads them into the evaluator and
 * opens a microphone recording that is held until OnDestroy; later plays reuse both. Pause,
 * Restart and Seek keep the evaluator in step with the audio by pausing or resetting it.
 */
using DSP;
using System;
using Zenject;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UniRx;
using Drasaren.WelEvaluator;
using LanleTor;
using Drasaren.Microphone;

public class EvaluatedPlaybackController : PlaybackController
{
    private ExerciseSong exerciseSong;
    private bool exerciseLoadedToEvaluator = false;
    private bool backingTrackSourceSet = false;
    private IDisposable recordingHandle;
    private MicSignalFeeder micSignalRef;
    private DiContainer diContainer;

    [Inject]
    public void InitializeDiContainer(DiContainer container, MicSignalFeeder micSignalFeeder)
    {
        diContainer = container;
        micSignalRef = micSignalFeeder;
    }

    public override void Initialize(ExerciseDataNew songAndScoreData, MusicScoreTimeGrid musicScoreTimeGrid, List<ChordChart.SongPartData> songParts, PlaytimeConsumer playtimeConsumerSource)
    {
        base.Initialize(songAndScoreData, musicScoreTimeGrid, songParts, playtimeConsumerSource);

        if (exerciseSong == null)
        {
            // This block runs only on the first Initialize, so the flags reset only here and later
            // Initialize calls keep the loaded exercise and player. Filling the protected
            // backingTrackPlayer here replaces the base StartAudioPlayback's lazy creation, and
            // the base OnDestroy clears this player.
            exerciseSong = diContainer.InstantiateComponent<ExerciseSong>(gameObject);
            backingTrackPlayer = exerciseSong.gameObject.AddComponent<BackingTrackPlayer>();
            exerciseSong.backingTrackPlayer = backingTrackPlayer;

            exerciseLoadedToEvaluator = false;
            backingTrackSourceSet = false;

            ExerciseSong globalExerciseSong = LanleTor.Instance.GetExerciseSong();
            // v1 and v2 are copied from the global exercise song.
            this.exerciseSong.v1 = globalExerciseSong.v1;
            this.exerciseSong.v2 = globalExerciseSong.v2;
        }
        // We don't want evaluation while chord charts
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = true;
    }

    public WelEvaluator GetWelEvalutor()
    {
        return exerciseSong.GetWelEvaluator();   
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Undoes the pause that Initialize set on the global evaluator, which is a different
        // object from this component's exerciseSong.
        LanleTor.Instance.GetExerciseSong().GetWelEvaluator().PauseEvaluation = false;
        Disposable.SafeDispose(ref recordingHandle);
    }

    public override void ChangeState(PlaybackState newState)
    {
        // While Unloaded, the state change waits for MicrophonePermission.RequirePermission(false) to emit and runs once
        // for each emission.
        if (AudioState.Value == PlaybackState.Unloaded)
        {
            MicrophonePermission.RequirePermission(false).Subscribe(_ =>
            {
                base.ChangeState(newState);
            });
        }
        else
        {
            base.ChangeState(newState);
        }
    }

    protected override void StartAudioPlayback()
    {
        // The source and the start position (zero, or where Seek put it before playback) are
        // applied once. Later plays resume from the player's current position.
        if (!backingTrackSourceSet)
        {
            backingTrackPlayer.SetAudioSource(backingTrack, false);
            backingTrackPlayer.SeekPlaybackPosition(startTime, true);
            backingTrackSourceSet = true;
        }

        if (!exerciseLoadedToEvaluator)
        {
            // The conversion builds a fresh time grid from the score and alignment data rather
            // than using the grid passed to Initialize.
            ExerciseData exerciseData = ChordChartToExercise.Convert(songPartsData, songAndScore.Score, songAndScore.ExerciseTrackId, songAndScore.Score.CreateTimeGrid(songAndScore.AlignmentMetaDataInfo), songAndScore.AlignmentMetaDataInfo, songAndScore.Song.Instrument, (int)VariableDeclarations.Retention.ChordChartEvaluationMode);
            exerciseSong.LoadExercise(exerciseData);
            exerciseSong.GetWelEvaluator().SetOpenStringMidiNotes(exerciseData.TuningNotes);
            exerciseSong.ApplyTimingThresholdsBasedOnSongLevel(1);
            exerciseSong.UpdateSongPlaybackRange(false);
            exerciseSong.ResetExerciseEvaluation();
            exerciseLoadedToEvaluator = true;
        }

        if (recordingHandle == null && exerciseLoadedToEvaluator)
        {
            recordingHandle = micSignalRef.RequestRecording();
        }

		// Each play resumes evaluation unless the user's chord chart evaluation mode is None,
		// which undoes the pause set by Pause.
		exerciseSong.GetWelEvaluator().PauseEvaluation =  UserSettingsManager.Instance.ChordChartEvaluationMode == UserSettingsManager.ChordChartEvaluationModeE.None;
        exerciseSong.Play(false);
    }

    protected override void Pause()
    {
        base.Pause();
        exerciseSong.GetWelEvaluator().PauseEvaluation = true;
        GC.Collect();
    }

    public override void Restart()
    {
        base.Restart();
        exerciseSong.ResetExerciseEvaluation();
    }

    public override void Seek(int measure, int beat, int beatsPerMeasure)
    {
        base.Seek(measure, beat, beatsPerMeasure);
        // Resetting after the jump keeps results from before the seek out of the new evaluation.
        exerciseSong.ResetExerciseEvaluation();
    }
}
