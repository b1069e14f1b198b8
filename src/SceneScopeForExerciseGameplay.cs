/*
 * Fills the exercise scene's container after registering it with MenuManager. It generates an
 * exercise song and exposes its evaluator, tempo track and playback range, binds the exercise data
 * streams, and binds backing-track states under several types. Some bindings are limited to named
 * consumers through WhenInjectedInto, so other classes cannot resolve those instances.
 */
using System;
using ExtensionUtilities;
using UniRx;
using Zenject;

public class SceneScopeForExerciseGameplay : Installer<SceneScopeForExerciseGameplay>
{
    public override void InstallBindings()
    {
        MenuManager.Instance.RegisterSceneContainer(this.Container);
        ExerciseSong exerciseSong = ExerciseSongDataProvider.GenerateExerciseSongObject();
        Container.BindInstance(exerciseSong).AsSingle();
        // IDisposable is left out of the evaluator's interface bindings, so it cannot be resolved
        // as an IDisposable from this container.
        Container.BindInterfacesAndSelfToExcludingTypes<Drasaren.WelEvaluator.WelEvaluator>(new Type[] { typeof(IDisposable)}).FromInstance(exerciseSong.GetWelEvaluator()).AsSingle();
        Container.BindInstance(exerciseSong.TempoTrack).AsSingle();
        Container.BindInstance(ExerciseSongDataProvider.GenerateBackingTrackState()).AsSingle();
        
        // Null emissions are filtered out, so consumers only see exercise data that has loaded.
        var loadedExerciseData = MainGameplayController.Instance.LoadedExerciseDataObservable
            .Where(data => data != null);
        Container.BindInstance(loadedExerciseData).AsSingle();
        
        var mostAppropriateExerciseDataObservable = MostAppropriateExerciseDataObservable.Latest;
        Container.BindInstance(mostAppropriateExerciseDataObservable).AsSingle();
        Container.Bind<ExerciseDataObservable>().FromInstance(mostAppropriateExerciseDataObservable).AsSingle();   // Bind hard types to make UnityEvents bind up in inspectors.

        // The same playback range is bound three times, each time visible only to one consumer
        // type.
        Container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle().WhenInjectedInto<ExerciseMiniMarkersEvaluationUpdater>();
        Container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle().WhenInjectedInto<ExerciseEventMiniMarkers>();
        Container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle().WhenInjectedInto<SongTimeLineUI>();

        // Each binding calls the generator separately; its result is bound under
        // BackingTrackState, PlayerSynthState and MidiReceiverAdapter in turn.
        Container.BindInstance<BackingTrackState>(ExerciseSongDataProvider.GenerateBackingTrackState()).AsSingle();
        Container.BindInstance<PlayerSynthState>(ExerciseSongDataProvider.GenerateBackingTrackState()).AsSingle();
        Container.BindInstance<MidiReceiverAdapter>(ExerciseSongDataProvider.GenerateBackingTrackState()).AsSingle();

        // The song is read from the latest loaded data once, while the bindings are installed.
        Container.BindInstance<ISong>(mostAppropriateExerciseDataObservable.LoadedSongData.Song).AsSingle();
        Container.BindInterfacesAndSelfTo<ExerciseSceneService>().AsSingle();
        // NonLazy creates the controller when the container starts rather than on its first
        // request.
        Container.BindInterfacesAndSelfTo<ExerciseBackingTrackController>().AsSingle().NonLazy();
        // The controller gets its own generated backing-track state through this conditional
        // binding.
        Container.BindInstance(ExerciseSongDataProvider.GenerateBackingTrackState()).WhenInjectedInto<ExerciseBackingTrackController>();
    }
}
