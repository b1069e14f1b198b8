/*
 * Binds the exercise audio track and evaluator from the DSP services, the exercise data from the
 * injected data container, and objects set on the scene, for the sheet-music scene. Injection
 * fills the fields before InstallBindings binds them.
 */
using MusicRepresentations;
using LanleTor;
using UniRx;
using UnityEngine;
using Zenject;

public class SheetMusicInstaller : MonoInstaller<SheetMusicInstaller>
{
    [SerializeField] private GameObject sheetMusicRoot;
    [SerializeField] private Staff staffPrefab;
    [SerializeField] private PlaybackTimeTo3DPositionMapper timeToCameraPositionMapper;
    ExerciseAudioTrack exerciseAudioTrack;
    Drasaren.WelEvaluator.IExerciseEvaluationSource evalSource;

    IObservable<ExerciseData> exerciseData;
    SongData songData;

    [Inject]
    public void InjectDependencies(ExerciseDataContainer exerciseDataContainer)
    {
        // During Zenject validation the DSP services are not called and the fields are left unset.
        if (Container.IsValidating)
            return;
        
        exerciseAudioTrack = LanleTor.DspServices.CreateExerciseAudioTrack();
        evalSource = LanleTor.DspServices.GetExerciseSong().GetWelEvaluator();

        exerciseData = ExerciseDataContainerExtensions.GetExerciseDataStream(exerciseDataContainer);
        songData = exerciseDataContainer.SongData;
    }

    public override void InstallBindings()
    {
        // One audio track instance serves both interfaces.
        Container.BindInstance<IDspExerciseSignalSource>(exerciseAudioTrack).AsSingle();
        Container.BindInstance<IExerciseAudioTrack>(exerciseAudioTrack).AsSingle();
        Container.BindInstance<Drasaren.WelEvaluator.IExerciseEvaluationSource>(evalSource).AsSingle();

        // Bound under the field's declared stream type.
        Container.BindInstance(exerciseData).AsSingle();
        Container.BindInstance(songData).AsSingle();

        Container.Bind<ITimeToPosition<float>>().FromInstance(timeToCameraPositionMapper).AsSingle();

        // Each Staff.Factory call instantiates the staff prefab as a child of the sheet music
        // root.
        Container.BindFactory<Staff, Staff.Factory>().FromComponentInNewPrefab(staffPrefab).UnderTransform(sheetMusicRoot.transform);
    }
}
