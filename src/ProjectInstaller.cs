/*
 * Registers app-wide services in the Zenject container and wires up networking settings, the MIDI
 * synth and the user input type stream. The player synth is loaded or unloaded as MIDI is switched
 * on or off. The exposed input type is derived from MIDI state, microphone state and a value that
 * ExerciseSong can push.
 */
using UnityEngine;
using System;
using Zenject;
using UniRx;

public class ProjectInstaller : MonoInstaller<ProjectInstaller>
{
    public override void InstallBindings()
    {
        Container.Bind<IDisposable>()
            .FromInstance(new NativeDebug());

        Container.Bind<IDisposable>()
            .FromInstance(new NativeLogging());

        Privaren.Networking.RequestStats.Initialize(ApiAddresses.ApiAddress);
        // YSAPIRequest reads both on every request it builds: the address as ApiRequest takes it,
        // and no parameters beyond the request's own (ApiRequest adds none either).
        Privaren.Networking.YSAPISettings.ApiAdressGenerator = () => ApiAddresses.ApiAddress;
        Privaren.Networking.YSAPIRequest.ExtraParameters = () => new System.Collections.Generic.KeyValuePair<string, object>[0];

        if (PlatformDefines.Android && !PlatformDefines.Editor)
        {
            JNIRegisteredThread.Initialize();
        }

        // One synth proxy instance is shared as a singleton, as an IDisposable and through
        // AppSettings.
        var playerSynth = new PlayerSynthProxy();
        Container.BindInstance(playerSynth).AsSingle();

        Container.Bind<IDisposable>().To<PlayerSynthProxy>().FromInstance(playerSynth);
        AppSettings.PlayerSynth = playerSynth;

        // NonLazy creates this provider when the container is built, rather than on first
        // injection.
        Container.BindInterfacesAndSelfTo<MidiRuntimeProvider>().AsSingle().NonLazy();
        Container.BindInterfacesAndSelfTo<ApplicationStateService>().AsSingle();
        Container.BindInterfacesAndSelfTo<UserInputBlockDispatcher>().AsSingle();
        Container.BindInterfacesAndSelfTo<FeatureFlagManager>().AsSingle();
        
        var midiDeviceManager = new MidiDeviceManager();
        var midiFeaturesService = new MidiFeaturesService(midiDeviceManager);
        midiFeaturesService.MidiEnabled.Do(midiEnabled => playerSynth.DoWithSynth(synth => synth.SetEnabled(midiEnabled))).Subscribe();
        Container.BindInterfacesAndSelfTo<MidiDeviceManager>().FromInstance(midiDeviceManager);
        Container.BindInstance(midiFeaturesService);

        // DistinctUntilChanged stops repeats of the same MIDI state from reloading the synth; the
        // subscription above still forwards every value to the synth's enabled flag.
        midiFeaturesService.MidiEnabled.DistinctUntilChanged().Subscribe(enableMidi => SetupSynth(playerSynth, enableMidi));

        // Both subjects start at None, so subscribers get a value at once and CombineLatest below
        // has an internal value from the start.
        var userInputType = new BehaviorSubject<UserInputType>(UserInputType.None);
        var internalUserInputType = new BehaviorSubject<UserInputType>(UserInputType.None);

        AudioEngine.EnsureInstance();
        // The scenes' MicSignalFeeder takes the engine from the container.
        Container.BindInstance(AudioEngine.Instance);
        // MIDI takes priority over the microphone: MIDI on gives MIDI, MIDI off with the
        // microphone running gives Audio, and anything else gives None.
        var combinedInputType = Observable.CombineLatest(
            midiFeaturesService.MidiEnabled,
            AudioEngine.Instance.InputState.Select(state => state.Running),
            (midiEnabled, microphoneRunning) => midiEnabled ? UserInputType.MIDI : (microphoneRunning ? UserInputType.Audio : UserInputType.None));
        // An Audio value pushed internally overrides MIDI but never revives None: combined MIDI
        // with internal Audio gives Audio, while combined None gives None.
        Observable.CombineLatest(combinedInputType, internalUserInputType,
            (combinedType, internalType) => combinedType == UserInputType.None ? UserInputType.None : (internalType == UserInputType.Audio ? internalType : combinedType))
            .DistinctUntilChanged().Subscribe(userInputType);

        Container.BindInstance<UniRx.IObservable<UserInputType>>(userInputType);
        // Only ExerciseSong receives the observer that feeds the internal input type.
        Container.BindInstance<UniRx.IObserver<UserInputType>>(internalUserInputType).WhenInjectedInto<ExerciseSong>();
    }

    void SetupSynth(PlayerSynthProxy playerSynth, bool enable)
    {
        if (enable)
        {
            playerSynth.LoadSynth(AudioEngine.Instance, SynthFactory.SFZFilename("PianoSmall"), 70.0f);
            playerSynth.DoWithSynth(ps =>
            {
                ps.SetSensitivity(AppSettings.GetMidiSensitivity());
                ps.SetVolume(1.0f);
                ps.SetEnabled(enable);
            });
        }
        else
        {
            playerSynth.UnloadSynth();
        }
    }
}
