/*
 * Binds the microphone signal feeder and the headphone detector connector as single instances,
 * under their interfaces and their own types.
 */
using Zenject;

public class InputManagerMicSignalFeederInstaller : Installer<InputManagerMicSignalFeederInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<Drasaren.Microphone.MicSignalFeeder>().AsSingle();
        Container.BindInterfacesAndSelfTo<HeadphoneDetectorConnector>().AsSingle();
    }
}
