/*
 * Scene installer that hands its container to PianoBindingsInstaller, which performs the scene's
 * bindings.
 */
using Zenject;

public class PianoSceneInstaller : MonoInstaller<PianoSceneInstaller>
{
	public override void InstallBindings()
	{
		PianoBindingsInstaller.Install(Container);
	}
}
