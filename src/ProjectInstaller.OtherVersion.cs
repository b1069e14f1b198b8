/*
 * Sets up project-wide services. It installs configs and purchasing, points request stats and API
 * request settings at the API address, and registers a JNI thread on Android devices. It then
 * binds rendering, loopback audio, video backgrounds, transitions and global input.
 */
using Audio;
using Networking;
using UniRx;
using UnityEngine;
using Privaren;
using Privaren.Meta;
using Privaren.Networking;
using Privaren.NPTLiveAudioLoopback;
using Privaren.VideoBackground;
using Zenject;

public class ProjectInstaller : MonoInstaller<ProjectInstaller>
{
	public override void InstallBindings()
	{
		Container.Install<ProjectConfigsInstaller>();
		Container.Install<PurchasingInstaller>();

		// RequestStats receives the address once, here. The generator below re-reads
		// ApiAddresses.ApiAddress on every call.
		RequestStats.Initialize(ApiAddresses.ApiAddress);
		YSAPIRequest.ExtraParameters = JourneyMapRequestParameters.GetParameters;
		YSAPISettings.ApiAdressGenerator = () => ApiAddresses.ApiAddress;
		// Editor runs skip this even when the build target is Android.
		if (PlatformDefines.Android && !PlatformDefines.Editor)
		{
			JNIRegisteredThread.Initialize();
		}

		Container.BindInterfacesAndSelfTo<RenderingProjectDefines>().AsSingle().NonLazy();
		Container.BindInterfacesAndSelfTo<LoopbackManager>().AsSingle();
		Container.BindInterfacesAndSelfTo<VideoBackgroundsManager>().AsSingle();
		Container.BindInterfacesAndSelfTo<TransitionScreens>().AsSingle();
		// NonLazy, so input handling exists from container start.
		Container.Bind<GlobalInputManager>().AsSingle().NonLazy();
	}
}
