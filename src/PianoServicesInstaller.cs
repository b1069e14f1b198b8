/*
 * Registers the piano's input services, session controller and state tracker as singletons, adding
 * an audio session handler only on iOS.
 */
using Zenject;

public class PianoServicesInstaller : Installer<PianoServicesInstaller>
{
	public override void InstallBindings()
	{
		Container.BindInterfacesTo<KeyboardInputService>().AsSingle();
		Container.BindInterfacesTo<MidiInputService>().AsSingle();
		Container.BindInterfacesTo<AudioInputService>().AsSingle();
		Container.BindInterfacesAndSelfTo<PianoSessionController>().AsSingle();
        // NonLazy builds the tracker during install rather than on its first request.
        Container.BindInterfacesAndSelfTo<PianoStateTracker>().AsSingle().NonLazy();
        if (PlatformDefines.IOS)
            Container.BindInterfacesAndSelfTo<IosAudioSessionHandler>().AsSingle();
    }
}
