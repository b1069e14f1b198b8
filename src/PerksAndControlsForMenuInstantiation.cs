/*
 * Creates one player synth proxy, publishes it both statically and through the container, and
 * binds MIDI, tuner status and playback services as single instances.
 */
using Zenject;

public class PerksAndControlsForMenuInstantiation : Installer<PerksAndControlsForMenuInstantiation>
{
    public override void InstallBindings()
    {
        PlayerSynthProxy playerSynthInterface = new PlayerSynthProxy();
        // The static reference and the binding below share this object, so both paths reach the
        // same proxy.
        SharedSoundResourcesProvider.PlayerSynth = playerSynthInterface;

        Container.BindInterfacesAndSelfTo<PlayerSynthProxy>().FromInstance(playerSynthInterface);
        Container.BindInterfacesAndSelfTo<MidiDeviceManager>().AsSingle();
        Container.Bind<WiFiTunerStatusProvider>().AsSingle();
        Container.BindInterfacesAndSelfTo<SingletonExtremeDisplacePlayback>().AsSingle();
    }
}
