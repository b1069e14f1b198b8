/*
 * Binds the current song, its evaluator and tempo track, the loaded-exercise observable, the
 * latest song data, its song and the current exercise into this scene's container. It also
 * registers the container with the MenuManager.
 */
using LanleTor;
using Zenject;

public class TabSceneInstaller : MonoInstaller<TabSceneInstaller>
{
        public override void InstallBindings()
        {
                SingletonBehaviour<MenuManager>.Instance.RegisterSceneContainer(Container);

                // The song is read once at install time; bound instances do not follow later song
                // changes.
                ExerciseSong exerciseSong = CurrentSongAndExerciseManager.CurrentSong;
                Container.BindInstance(exerciseSong).AsSingle();
                Container.BindInstance(exerciseSong.GetWelEvaluator()).AsSingle();
                Container.BindInstance(exerciseSong.TempoTrack).AsSingle();
                Container.BindInstance(SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseDataObservable).AsSingle();

                SingletonBehaviour<MenuManager>.Instance.RegisterSceneContainer(Container);

                SongData songData = SongData.Latest;
                Container.BindInstance(songData).AsSingle();
                // Bound under IBackingTrackStateProvider so that consumers asking for that type get the current
                // exercise.
                Container.BindInstance<IBackingTrackStateProvider>(CurrentSongAndExerciseManager.CurrentExercise).AsSingle();
                // ISong resolves to the song inside the latest song data, not to the exercise song
                // bound above.
                Container.BindInstance<ISong>(songData.LoadedSongData.Song).AsSingle();
        }
}
