/*
 * Sets up the voice scene's container. It binds the current song with both its evaluators, the
 * tempo track, the loaded-exercise observable, the current exercise, the time-to-position mapper,
 * the latest song data and its song. It also adds note statistics built here and a pooled supply
 * of beat grid lines. The container is registered with the MenuManager midway through.
 */
using LanleTor;
using UnityEngine;
using Zenject;

public class VoiceSceneInstaller : MonoInstaller<VoiceSceneInstaller>
{
        [SerializeField] private BeatGridLine beatGridLinePrefab;
        [SerializeField] private Transform beatGridLineTransform;
        [SerializeField] private PlaybackTimeTo3DVoicePositionMapper playbackTimeTo3DVoicePositionMapper;

        public override void InstallBindings()
        {
                ExerciseSong exerciseSong = CurrentSongAndExerciseManager.CurrentSong;
                Container.BindInstance(exerciseSong).AsSingle();
                Container.BindInstance(exerciseSong.GetWelEvaluator()).AsSingle();
                Container.BindInstance(exerciseSong.GetVoiceEvaluator()).AsSingle();
                Container.BindInstance(exerciseSong.TempoTrack).AsSingle();
                Container.BindInstance(SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseDataObservable).AsSingle();
                // The exercise is bound here as its own type and again under IBackingTrackStateProvider below.
                Container.BindInstance(CurrentSongAndExerciseManager.CurrentExercise).AsSingle();
                // Consumers depend on ITimeToPosition<float>, not on the concrete mapper.
                Container.BindInstance<ITimeToPosition<float>>(playbackTimeTo3DVoicePositionMapper).AsSingle();

                // The statistics object subscribes to the observable immediately and reads
                // open-string notes from the same evaluator bound above.
                var noteStatistics = new ExerciseNoteStatistics(SingletonBehaviour<MainGameplayController>.Instance.LoadedExerciseDataObservable, exerciseSong.GetWelEvaluator());
                Container.BindInstance(noteStatistics).AsSingle();

                // Registration happens after the gameplay bindings and before the song data
                // bindings below.
                SingletonBehaviour<MenuManager>.Instance.RegisterSceneContainer(Container);

                SongData songData = SongData.Latest;
                Container.BindInstance(songData).AsSingle();
                Container.BindInstance<IBackingTrackStateProvider>(CurrentSongAndExerciseManager.CurrentExercise).AsSingle();
                Container.BindInstance<ISong>(songData.LoadedSongData.Song).AsSingle();

                // The pool pre-creates 30 lines from the prefab under beatGridLineTransform and
                // adds one instance at a time when it runs empty.
                Container.BindMemoryPool<BeatGridLine, BeatGridLine.Pool>()
                    .WithInitialSize(30)
                    .ExpandByOneAtATime()
                    .FromComponentInNewPrefab(beatGridLinePrefab).UnderTransform(beatGridLineTransform);
        }
}
