/*
 * Builds the audio sub-container: the audio engine and microphone feeder as single instances, plus
 * a platform audio component added to the sub-container object on iOS or Android. The marked
 * fields receive these when the installer is resolved, so other containers can take them through
 * BindInstancesTo.
 */
using Zenject;
using UnityEngine;

[ZenjectAllowDuringValidation]
public class AudioManagerInstaller : SubContainerInstaller<AudioManagerInstaller>
{
    [BindBySelf]
    private AudioEngine audioEngine;
    [BindBySelf]
    private Drasaren.Microphone.MicSignalFeeder micSignalFeeder;
    [BindBySelf]
    private PlatformAudioManager platformAudioManager; // For iOS/Android

    protected override void InstallSubContainer(DiContainer outerContainer, DiContainer subContainer, GameObject subContainerObject)
    {
        // Expose platform-specific managers to outside.
        subContainer.Bind<PlatformAudioManager>().FromInstance(GetPlatformAudioManager(subContainerObject));

        subContainer.BindInterfacesAndSelfTo<AudioEngine>().AsSingle();
        subContainer.BindInterfacesAndSelfTo<Drasaren.Microphone.MicSignalFeeder>().AsSingle();
    }

    private static PlatformAudioManager GetPlatformAudioManager(GameObject gameObject)
    {
        if (PlatformDefines.IOS)
        {
            return gameObject.AddComponent<iosAudioManager>();
        }
        else if (PlatformDefines.Android)
        {
            // Only the Android component is initialized here; on a platform that is neither iOS
            // nor Android the method returns null.
            var androidAudioManager = gameObject.AddComponent<AndroidAudioManager>();
            androidAudioManager.Initialize();
            return androidAudioManager;
        }
        return null;
    }
}
