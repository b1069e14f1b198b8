/*
 * Runs a loaded exercise in the content test scene. Consume hides the file menu, shows the overlay
 * and starts a coroutine. The coroutine builds a fresh child DI container for each exercise, binds
 * the song, evaluation and playback objects into it, and creates the 3D gameplay prefab from it.
 * ClearAllExisting tears down that exercise's audio, visuals, bindings and UI. Reload and
 * GoBackToFileSelection both run it first, then either load again or return to the file menu.
 * Exercise data is also published to subscribers through an observable.
 */
using System.Collections;
using Evaluation;
using UniRx;
using UnityEngine;
using Zenject;


namespace ContentTest {
    public class MainController : MonoBehaviour, IContentConsumer, IExerciseDataProvider {
        public IObservable<ExerciseData> ExerciseDataLoaded => onExerciseDataLoaded;
        
        public IObservable<Tuple<Song, ExerciseData>> LegacyExerciseDataLoadedWithSongData { get; private set; }

        /// <summary>
        /// This is null until an exercise has been loaded.
        /// </summary>
        public ExerciseData LoadedExerciseData => loadedSongData?.ExerciseEvents;
        public Song SongData { get; private set; }

        /// <summary>
        /// Emits the exercise data each time LoadDataAndRun starts a new exercise.
        /// </summary>
        private readonly Subject<ExerciseData> onExerciseDataLoaded = new Subject<ExerciseData>();

        private DiContainer container;

        private GameObject mainGameplay3D;

        private DiContainer mainContainer;
        private ExerciseVisualizerUpdater annotationRunner;
        private ExerciseAudioTrack exerciseAudioTrack;
        private ExerciseSong exerciseSong;
        private IPrivarenContentApi contentLoader;
        private LoadedSongData loadedSongData;

        private PlaybackOptionsMenuController mainStateKeyboardInputController;

        [Inject]
        public void Initialize(DiContainer projectContainer, ExerciseVisualizerUpdater annotationRunner,
            ExerciseAudioTrack exerciseAudioTrack,
            ExerciseSong exerciseSong, IPrivarenContentApi contentLoader) {
            mainContainer = projectContainer;
            // Creates a first child container so the first UnbindAll in LoadDataAndRun has a
            // container to act on.
            container = projectContainer.CreateSubContainer();
            this.annotationRunner = annotationRunner;
            this.exerciseAudioTrack = exerciseAudioTrack;
            this.exerciseSong = exerciseSong;
            this.contentLoader = contentLoader;
        }

        public void Consume(LoadedContent exercise) {
            SimpleMenuPage<ContentTestFileMenuPage>.Hide();
            ContentTestMainOverlay.Show();

            StartCoroutine(LoadDataAndRun(exercise));
        }

        private IEnumerator LoadDataAndRun(LoadedContent exercise,
            Instrument instrument = Instrument.Guitar) {
            // Drops the previous exercise's bindings before the child container is replaced.
            container.UnbindAll();

            // We need to create an inner Zenject container to bind new content per exercise to allow for 
            // reloading of other assets
            container = mainContainer.CreateSubContainer();
            // but menu manager needs to know we are using a special container for this context
            SingletonBehaviour<MenuManager>.Instance.RegisterSceneContainer(container);

            loadedSongData = exercise.LoadedSongData;
            SongData = exercise.LoadedSongData.Song;
            // Subscribers are notified before the container bindings below exist, so they get the
            // data but cannot yet resolve this exercise's objects.
            onExerciseDataLoaded.OnNext(exercise.ExerciseData);

            container.BindInterfacesAndSelfTo<LoadedSongData>().FromInstance(loadedSongData).AsSingle();

            annotationRunner.SetExerciseData(loadedSongData.ExerciseEvents.Annotations);
            annotationRunner.SetShouldUpdateVisualizer(true);

            var songStringTuning = exercise.SongAndScore.Score.GetStringTuning(exercise.SongAndScore.ExerciseTrackId);

            var oldFormatSongStringTuning = songStringTuning.GetOldFormat();
            // The evaluation input takes the string tuning in its older format, converted from the
            // score's exercise track, and no async scenes.
            var evaluationInput = new EvaluationInput(loadedSongData, new AsyncScene[0], oldFormatSongStringTuning);

            container.BindInterfacesAndSelfTo<EvaluationInput>().FromInstance(evaluationInput).AsSingle();

            // Waits one frame before the evaluator is set up and the exercise is loaded.
            yield return null;
            
            var welEvaluator = exerciseSong.GetWelEvaluator();
            welEvaluator.SetEvaluatedInstrument(instrument, null, false);

            container.BindInstance(welEvaluator).AsSingle();
            container.BindInterfacesAndSelfTo<SongTicksCalculator>().AsSingle().NonLazy();

            exerciseSong.LoadExercise(exercise.ExerciseData);
            exerciseSong.UpdateSongPlaybackRange(
                false); //post load exercise we are ensuring the min exercise duration is respected in case we are not supporting click tracks yet

            // The playback range is bound only for these three consumer types, each getting the
            // same instance.
            container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle()
                .WhenInjectedInto<ExerciseMiniMarkersEvaluationUpdater>();
            container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle()
                .WhenInjectedInto<ExerciseEventMiniMarkers>();
            container.BindInstance(exerciseSong.ActivePlaybackRange).AsSingle().WhenInjectedInto<SongTimeLineUI>();

            container.BindInstance(Observable.Return(exercise.ExerciseData)).AsSingle();

            container.BindInstance(exerciseSong.TempoTrack).AsSingle();
            exerciseAudioTrack.SetAudioSource(exercise.BackingTrack);

            // The prefab is created through the child container, so its components are injected
            // with the bindings made above; every binding it needs must exist before this line.
            mainGameplay3D = container.InstantiatePrefabResource("Gameplay3DElements");

            mainGameplay3D.GetComponentInChildren<Camera>().clearFlags = CameraClearFlags.SolidColor;

            mainGameplay3D.GetComponentInChildren<PartLabels>().enabled = false;

            SongTimeLineUI.Show();
            // Turns off lesson-countdown, no-feedback and hand-image parts of the timeline UI,
            // which this scene does not use; the last two are checked for null first.
            MenuPage<SongTimeLineUI>.Instance.GetComponentInChildren<TimeUntilNextLessonUpdater>().enabled = false;
            var activateWhenNoFeedback = MenuPage<SongTimeLineUI>.Instance.GetComponentInChildren<ActivateWhenNoFeedback>();
            if (activateWhenNoFeedback != null) activateWhenNoFeedback.gameObject.SetActive(false);
            var handImageChanger = MenuPage<SongTimeLineUI>.Instance.GetComponentInChildren<HandImageChanger>();
            if (handImageChanger != null) handImageChanger.gameObject.SetActive(false);
            exerciseSong.StartSong();
            container.BindInterfacesAndSelfTo<PostHitLogicSequenceSender>().AsSingle();
            container.BindInterfacesAndSelfTo<PlaybackOptionsMenuController>().AsSingle();
            // Kept so ClearAllExisting can dispose it when the exercise is torn down.
            mainStateKeyboardInputController = container.Resolve<PlaybackOptionsMenuController>();

            // Called last, after every part of the loaded content has been handed off.
            exercise.Dispose();
        }

        /// <summary>
        /// Must run before a new exercise loads, so the old audio, visualizer updates, 3D objects
        /// and timeline do not remain alongside the new ones.
        /// </summary>
        private void ClearAllExisting() {
            container.UnbindAll();

            // Ensure old exercise tracks are unloaded
            exerciseAudioTrack.SetAudioSource(null);
            annotationRunner.SetShouldUpdateVisualizer(false);

            // hide all old 3D data
            if (mainGameplay3D != null) {
                Destroy(mainGameplay3D);
            }

            mainStateKeyboardInputController.Dispose();
            SongTimeLineUI.Hide();
        }

        public void Reload() {
            ClearAllExisting();

            // Reloads the last content and runs it through the same coroutine; an error shows a
            // popup instead of returning to the file menu.
            GenericWaitingScreen.ShowFor(contentLoader.ReloadContent(),
                exercise => { StartCoroutine(LoadDataAndRun(exercise)); },
                e => { GenericErrorPopup.Show(e.Message); },
                "Processing...");
        }

        /// <summary>
        /// Tears down the running exercise and hides the overlay before showing the file menu
        /// again.
        /// </summary>
        public void GoBackToFileSelection() {

            ClearAllExisting();
            ContentTestMainOverlay.Hide();

            // Create the file selection menu page
            SimpleMenuPage<ContentTestFileMenuPage>.Show();

        }
    }
}
