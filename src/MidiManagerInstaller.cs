/*
 * Builds the MIDI sub-container of device, signal, input and router services, and creates one
 * player-synth proxy that is both bound here and published through a static holder.
 */
using Zenject;
using UnityEngine;

[ZenjectAllowDuringValidation]
public class MidiManagerInstaller : SubContainerInstaller<MidiManagerInstaller>
{
    [BindBySelf]
    MidiSignalManager midiSignalManager;
    [BindBySelf]
    MidiDeviceManager midiDeviceManager;
    [BindBySelf]
    ISigningDevice signingDevice;
    [BindBySelf]
    PlayerSynthProxy playerSynthProxy;
    [BindBySelf]
    MidiInputFeeder midiInputFeeder;

    protected override void InstallSubContainer(DiContainer outerContainer, DiContainer subContainer, GameObject subContainerObject)
    {
        subContainer.BindInterfacesAndSelfTo<MidiDeviceManager>().AsSingle();
        subContainer.BindInterfacesAndSelfTo<SigningDevice>().AsSingle();
        subContainer.Bind<MidiSignalManager>().AsSingle();
        subContainer.BindInterfacesAndSelfTo<MidiInputFeeder>().AsSingle().NonLazy();

        // The proxy is made eagerly and stored statically so code outside the container gets this
        // same instance; each install replaces the stored one.
        var proxy = new PlayerSynthProxy();
        PlayerSynthHolder.PlayerSynth = proxy;

        subContainer.BindInterfacesAndSelfTo<PlayerSynthProxy>().FromInstance(proxy);

        subContainer.Bind<MidiInputRouter>().AsSingle().NonLazy();
    }
}
