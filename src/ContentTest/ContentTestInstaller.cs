/*
 * Configures the Zenject container for the content-test scene. It runs static setup, starts the
 * audio engine, creates a MIDI feeder object, binds mock adapters where real services would go and
 * shares one user-input subject. It then binds the controllers, screens and the LanleTor track and
 * song. Non-lazy bindings create the bootstrapper and playback screen as soon as the container
 * starts, even if nothing requests them.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;
using Drasaren.Microphone;
using LanleTor;
using Gameplay;

namespace ContentTest
{
	public class ContentTestInstaller : MonoInstaller
	{
		public override void InstallBindings() {
			// Initialize static classes
			ColorTintedIconButton.StaticInit();
			ScoreMultiplierColorChanger.SetBackgroundColors();

			// Inject dependencies
			ConstraintBasedLayoutManagerInstaller.Install(Container);
			Container.BindInterfacesAndSelfTo<ConstraintBasedLayoutManagerInitializer>().AsSingle();
			// The empty Subscribe only sets the initialization going; no handler here looks at its
			// result.
			AudioEngine.Initialize().Subscribe();
			GameObject midiInputFeederObject = new GameObject("MidiInputFeeder");
			midiInputFeederObject.AddComponent<MidiInputFeeder>();
			UniRx.MainThreadDispatcher.Initialize();

			// Fake adapters
			var notationSettingsAdapter = new MockNotationSettingsAdapter();
			var gameplayStateAdapter = new MockGameplayStateAdapter();
			var feedbackAdapter = new MockFeedbackAdapter();
			var gameplayEvaluationAdapter = new MockGameplayEvaluationAdapter();

			// Bind the adapters, so users can use various services
			Container.BindInterfacesAndSelfTo<INotationSettingsAdapter>().FromInstance(notationSettingsAdapter);
			// Each mock instance is bound as the single provider of one interface, and the mock
			// names differ from the interfaces they serve; for example, MockFeedbackAdapter
			// answers IPlaytimeManager.
			Container.BindInstance<IPlaytimeManager>(feedbackAdapter).AsSingle();
            Container.BindInstance<ISkillLevel>(gameplayStateAdapter).AsSingle();
            Container.BindInterfacesAndSelfTo<MockTrainingProfile>().AsSingle();
			Container.BindInstance<IGameplayServices>(gameplayEvaluationAdapter).AsSingle();
			Container.Bind<MicSignalFeeder>().AsSingle();
			// Both bindings use AsSingle on the same concrete type, so they share one
			// MicSignalFeeder, and binding it as IDisposable lets Zenject dispose it when the
			// context is torn down.
			Container.Bind<IDisposable>().To<MicSignalFeeder>().AsSingle();

			// Starting at NoInput means a new subscriber gets a current value at once. Any class
			// can read the observable, but only ExerciseSong receives the observer side that
			// pushes new values.
			UniRx.BehaviorSubject<UserInputType> userInputSubject = new UniRx.BehaviorSubject<UserInputType>(UserInputType.NoInput);
			Container.BindInstance<UniRx.IObservable<UserInputType>>(userInputSubject);
			Container.BindInstance<UniRx.IObserver<UserInputType>>(userInputSubject).WhenInjectedInto<ExerciseSong>();

			var analytics = new MockAnalytics();
			Container.BindInterfacesAndSelfTo<IShopAnalytics>().FromInstance(analytics).AsSingle();
			Container.BindInterfacesAndSelfTo<MainController>().FromNewComponentOnNewGameObject().AsSingle();
			Container.BindInterfacesAndSelfTo<CurrentSongDownloader>().AsSingle();
			Container.BindInterfacesAndSelfTo<PauseToggle>().AsSingle();

			LanleTorInstaller.InstallBindings(Container);
			// These two bindings read the track and song out of LanleTorInstaller, so its
			// InstallBindings call must run first.
			Container.BindInterfacesAndSelfTo<ExerciseAudioTrack>().FromInstance(LanleTorInstaller.GetAudioTrack()).AsSingle();
			Container.BindInterfacesAndSelfTo<ExerciseSong>().FromInstance(LanleTorInstaller.GetSong()).AsSingle();

			Container.BindInterfacesAndSelfTo<DspTrackProvider>().AsSingle();

			Container.BindInterfacesAndSelfTo<MainMenu>().AsSingle();
			
			Container.BindInterfacesAndSelfTo<ExerciseLogic>().AsSingle();
			Container.BindInterfacesAndSelfTo<PrivarenApi>().AsSingle();

			Container.BindInterfacesAndSelfTo<ContentTestBootstrapper>().AsSingle().NonLazy();
			// Bound to its interfaces only, so it resolves as IInputManager but not as
			// InputManager.
			Container.BindInterfacesTo<InputManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<GameplayManager>().AsSingle();
			Container.BindInterfacesAndSelfTo<ContentTestPlaybackScreen>().AsSingle().NonLazy();
            Container.BindInterfacesTo<MockGameplayRecorder>()
                .FromNewComponentOnNewGameObject()        
                .WithGameObjectName("MockGameplayRecorder") 
                .AsSingle();
        }
	}
}
