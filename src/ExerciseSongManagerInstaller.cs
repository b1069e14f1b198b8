/*
 * Builds the per-exercise sub-container: it pulls the audio and MIDI services in from their own
 * installers, then adds the evaluator, the song and audio-track components on the sub-container
 * object, and an evaluation runner created eagerly.
 */
using LanleTor.Evaluation;
using Zenject;
using UnityEngine;
using Drasaren.WelEvaluator;

[ZenjectAllowDuringValidation]
public class ExerciseSongManagerInstaller : SubContainerInstaller<ExerciseSongManagerInstaller>
{
    // Audio asset classes
    [BindBySelf]
    ExerciseSong exerciseSong;
    [BindBySelf]
    ExerciseAudioTrack exerciseAudioTrack;
    [BindBySelf]
    BackingTrackPlayer backingTrackPlayer;
    [BindBySelf]
    EvaluationSignalEvaluator signalEval;
    [BindBySelf]
    MicrophoneParamAdapter microphoneAdapter;
    [BindBySelf]
    IMixableAudioTrack mixableAudioTrack;

    protected override void InstallSubContainer(DiContainer outerContainer, DiContainer subContainer, GameObject subContainerObject)
    {
        // Resolving the other installers from the outer container builds their sub-containers
        // first, then copies their exposed instances in here.
        outerContainer.Resolve<AudioManagerInstaller>().BindInstancesTo(subContainer);
        outerContainer.Resolve<MidiManagerInstaller>().BindInstancesTo(subContainer);

        subContainer.Bind<Drasaren.WelEvaluator.WelEvaluator>().AsSingle().WithArguments((float)AudioEngine.SampleRate);
        subContainer.Bind<ExerciseSong>().FromNewComponentOn(c=> subContainerObject).AsSingle();
        subContainer.BindInterfacesAndSelfTo<ExerciseAudioTrack>().FromNewComponentOn(c=> subContainerObject).AsSingle();

        // BackingTrackPlayer requests get the same ExerciseAudioTrack singleton, not a second
        // component.
        subContainer.Bind<BackingTrackPlayer>().To<ExerciseAudioTrack>().FromResolve();
        subContainer.Bind<EvaluationRunner>().AsSingle().NonLazy();
    }
}
