using Zenject;

/// <summary>
/// The bindings a lesson's 3D gameplay scene shares with the others (TabSceneInstaller, VoiceSceneInstaller): the
/// play's inputs, the song the DSP side plays with its evaluator, tempo and exercise (as each one loads), and its
/// audio track as the playback state. The scene's container is registered with the MenuManager, so the pages
/// opened while the scene is loaded are injected from it.
/// </summary>
public class LessonTabInstaller : Installer<LessonTabInstaller>
{
    public override void InstallBindings()
    {
        SingletonBehaviour<MenuManager>.Instance.RegisterSceneContainer(Container);

        ExerciseSong exerciseSong = LanleTor.Instance.GetExerciseSong();
        Container.BindInstance(EvaluationInput.Latest).AsSingle();
        Container.BindInstance(exerciseSong).AsSingle();
        Container.BindInstance(exerciseSong.GetWelEvaluator()).AsSingle();
        Container.BindInstance(exerciseSong.TempoTrack).AsSingle();
        Container.BindInstance(exerciseSong.Exercises).AsSingle();
        Container.BindInstance<IBackingTrackStateProvider>(exerciseSong.GetExerciseAudioTrack()).AsSingle();
    }
}
