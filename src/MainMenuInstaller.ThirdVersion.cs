/*
 * Fills the main menu scene's Zenject container. It runs the config, utility, analytics and APM
 * sub-installers first, then binds the song, lesson, artist, genre, teacher and journey managers.
 * Storage, preferences and the gameplay recorder are chosen by platform, followed by gameplay
 * components and factories for sheet music staffs and fretboards. The purchase tracker and the
 * menu analytics are built by hand, so their static holders point at the same instance the
 * container hands out.
 */
using Journey;
using Networking;
using Pathfinders;
using UnityEngine;
using Privaren;
using Privaren.VoiceEngine;
using Zenject;

public class MainMenuInstaller : MonoInstaller<MainMenuInstaller>
{
	/// <summary>
	/// Each Create from the SheetMusicStaffRenderer factory instantiates this prefab and returns
	/// its renderer component.
	/// </summary>
	[SerializeField] GameObject sheetMusicPrefab;
	/// <summary>
	/// Each Fretboard Create builds this prefab in its own subcontainer through FretboardInstaller,
	/// which receives the Instrument argument.
	/// </summary>
	[SerializeField] GameObject fretboardPrefab;

	public override void InstallBindings()
	{
		Container.Install<GameConfigInstaller>();
		Container.Install<MenuUtilityInstaller>();
		Container.Install<AnalyticsInstaller>();
		Container.Install<APMInstaller>();
		var leanplumPurchaseTracker = new LeanplumPurchaseTracker();
		// The static slot and the binding below share this one instance, so static and injected
		// users see the same tracker.
		SingletonManager.TeacherProfileManager = leanplumPurchaseTracker;
		Container.BindInterfacesAndSelfTo<LeanplumPurchaseTracker>().FromInstance(leanplumPurchaseTracker).AsSingle();
		Container.BindInterfacesAndSelfTo<SongSearchManager>().AsSingle();
		Container.BindInterfacesAndSelfTo<SongGroupManager>().AsSingle();
		Container.BindInterfacesTo<Lessons>().AsSingle();
		Container.BindInterfacesAndSelfTo<SongManager>().AsSingle();
		Container.Bind<ArtistManager>().AsSingle();
		Container.BindInterfacesAndSelfTo<GenreManager>().AsSingle();
		var menuManagerAnalytics = new MenuManagerAnalytics();
		// Queued so the container injects this hand-made instance, which is also reachable through
		// AnalyticsSingletons.
		Container.QueueForInject(menuManagerAnalytics);
		AnalyticsSingletons.MenuManagerAnalytics = menuManagerAnalytics;
		Container.BindInterfacesAndSelfTo<MenuManagerAnalytics>().FromInstance(menuManagerAnalytics).AsSingle();
		Container.BindInterfacesAndSelfTo<UserTeacherManager>().AsSingle();
		Container.BindInterfacesTo<JourneyMapManager>().AsSingle();
		// Only iOS device players get the iOS storage, iOS preferences and ReplayKit recorder. The
		// editor and every other platform get generic storage, generic preferences and a mock
		// recorder.
		if (PlatformDefines.IOS && !PlatformDefines.Editor)
		{
			Container.BindInterfacesTo<PlayerPreferencesIOS>().AsSingle();
			Container.BindInterfacesTo<IOSSystemFileManager>().FromNewComponentOnNewGameObject().WithGameObjectName("IOS File Manager").AsSingle();
			Container.BindInterfacesTo<ReplayKitGameplayRecorder>().FromNewComponentOnNewGameObject().WithGameObjectName("ReplayKitGameplayRecorder").AsSingle();
		}
		else
		{
			Container.BindInterfacesTo<SystemStorageFileManager>().AsSingle();
			Container.BindInterfacesTo<PlayerPreferences>().AsSingle();
			Container.BindInterfacesTo<MockGameplayRecorder>().FromNewComponentOnNewGameObject().WithGameObjectName("MockGameplayRecorder").AsSingle();
		}
		Container.BindInterfacesAndSelfTo<FeedbackDetector>().AsSingle();
		// NonLazy bindings are created when the container starts, even if nothing injects them.
		Container.BindInterfacesAndSelfTo<XmlSongProviderTriggerer>().AsSingle().NonLazy();
		Container.BindInterfacesAndSelfTo<SongUnlocker>().AsSingle();
		Container.BindInterfacesAndSelfTo<ChordsDatabase>().AsSingle().NonLazy();
		Container.BindInterfacesAndSelfTo<MicrophonePermissionManager>().AsSingle().NonLazy();
		Container.Bind<IVideoPlayerFactory>().To<VideoPlayerFactory>().AsSingle();
		// AsTransient gives each consumer its own VoiceEngine.
		Container.Bind<VoiceEngine>().AsTransient();
		Container.BindInterfacesAndSelfTo<MainGameplayController>().FromNewComponentOnNewGameObject().WithGameObjectName("MainGameplayController").AsSingle();
		Container.BindInterfacesAndSelfTo<ScoringHandler>().FromNewComponentOnNewGameObject().WithGameObjectName("ScoringHandler").AsSingle().NonLazy();
		Container.BindFactory<SheetMusicStaffRenderer, SheetMusicStaffRenderer.Factory>().FromComponentInNewPrefab(sheetMusicPrefab);
		Container.BindFactory<Instrument, Fretboard, Fretboard.Factory>().FromSubContainerResolve().ByNewPrefab<FretboardInstaller>(fretboardPrefab);
		Container.Bind<Tuner>().AsSingle();
		Container.BindInterfacesTo<PowerManager>().AsSingle().NonLazy();
	}
}
