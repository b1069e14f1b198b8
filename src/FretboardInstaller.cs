/*
 * Collects an instrument, a backing-track state and an exercise data stream at injection time,
 * then binds them together with the serialized fretboard in this installer's container.
 * InjectDependencies must run before InstallBindings, because the bindings read the fields it
 * fills.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class FretboardInstaller : MonoInstaller<FretboardInstaller>
{
    [SerializeField]
    private Fretboard fretboard;

    private Instrument instrument;
    private IObservable<ExerciseData> exerciseData;
    private BackingTrackState backingTrackState;

    [Inject]
    public void InjectDependencies(Instrument instrument, ExerciseTemplate exerciseTemplate)
    {
        this.instrument = instrument;
        // During container validation the two providers are not called, so those fields keep their
        // default null when bound.
        if (!Container.IsValidating)
        {
            this.backingTrackState = ExerciseSongDataProvider.GenerateBackingTrackState();
            this.exerciseData = ExerciseDataProvider.GetExerciseDataForTemplateObservable(exerciseTemplate);
        }
    }

    public override void InstallBindings()
    {
        Container.BindInstance(instrument).AsSingle();
        Container.BindInstance(backingTrackState).AsSingle();
        Container.BindInstance(exerciseData).AsSingle();
        Container.Bind<Fretboard>().FromInstance(fretboard);
    }
}
