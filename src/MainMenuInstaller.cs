using System;
using Drasaren.Microphone;
using Zenject;

public class MainMenuInstaller : MonoInstaller<MainMenuInstaller>
{
        public override void InstallBindings()
        {
                Container.BindInterfacesAndSelfTo<AcMEHGf>().AsSingle();
                Container.BindInterfacesAndSelfTo<fWQaNPB>().AsSingle();
                Container.BindInterfacesTo<AdLessonController>().AsSingle();
                Container.BindInterfacesTo<AdLessonsManager>().AsSingle();
                Container.BindInterfacesAndSelfTo<NotationManager>().AsSingle();
                Container.BindInterfacesTo<LyricsModeController>().AsSingle();

                Container.Bind<MicSignalFeeder>().AsSingle();
                // Both AsSingle bindings share one instance, so the feeder disposed as IDisposable
                // is the one injected elsewhere.
                Container.Bind<IDisposable>().To<MicSignalFeeder>().AsSingle();

                var exerciseTypeManager = new GameplayServices();
                // One instance serves both roles. Everyone gets it as IGameplayServices, and only the two
                // classes below get the concrete type.
                Container.BindInstance<IGameplayServices>(exerciseTypeManager).AsSingle();

                Container.BindInstance<GameplayServices>(exerciseTypeManager).WhenInjectedInto<MainGameplayController>();
                Container.BindInstance<GameplayServices>(exerciseTypeManager).WhenInjectedInto<TunerHistory>();
                // How the player is heard in gameplay (the status notifier reads it), from the
                // evaluator the gameplay services publish.
                Container.BindInterfacesAndSelfTo<PlayerAudioLevel>().AsSingle();

                Container.BindInterfacesAndSelfTo<NotificationsManager>().AsSingle();
                // Listens from the start for the server's subscription notices (subscribed, upgraded, incident
                // cleared); the payment page is injected with it.
                Container.BindInterfacesAndSelfTo<SubscriptionNotificationHandler>().AsSingle().NonLazy();
                // The free trial the trial page starts; it waits on the notifications for the subscription.
                Container.Bind<FreeTrial>().AsSingle();
                // What the notifications manager is built with: the notification socket, and the teachers and
                // assignments it waits for (scene singletons, each made on its own GameObject).
                Container.Bind<NotificationWebSocket>().AsSingle();
                Container.Bind<TeachersManager>().FromNewComponentOnNewGameObject().AsSingle();
                Container.Bind<AssignmentsManager>().FromNewComponentOnNewGameObject().AsSingle();
                // The third-party service status the public profile page waits for (asked when first injected).
                Container.Bind<ThirdPartyServiceStatus>().AsSingle();
                // NonLazy creates it at install even if nothing injects it.
                Container.BindInterfacesAndSelfTo<JNEcEdf>().AsSingle().NonLazy();

                // Built by hand because it needs AudioEngine.Instance.
                var feedbackDetector = new FeedbackDetector();
                Container.BindInterfacesAndSelfTo<FeedbackDetector>().FromInstance(feedbackDetector);

                // What the mixer (MixerController, the mixer pages, the voice lyrics page) is injected with: the
                // gameplay controller's song events as streams and the mixer's analytics events.
                Container.Bind<MainGameplayEvents>().AsSingle();
                Container.Bind<InstrumentMixerAnalytics>().AsSingle();
                // Whether MIDI input is used (the audio set-up page, the gameplay status notifier and the chord
                // minigame are injected with it).
                Container.Bind<MidiAvailability>().AsSingle();
                // The evaluator of the exercise song the DSP side plays, for the pages that listen to the player
                // outside a song (the interactive video lessons); asked for once the start has made the song.
                Container.Bind<Drasaren.WelEvaluator.WelEvaluator>().FromMethod(_ => global::LanleTor.Instance.GetExerciseSong().GetWelEvaluator()).AsSingle();
        }
}
