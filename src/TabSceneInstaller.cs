/*
 * Installs only the lesson tab bindings into this scene's container.
 */
using Zenject;

public class TabSceneInstaller : MonoInstaller<TabSceneInstaller>
{
	public override void InstallBindings()
	{
		Container.Install<LessonTabInstaller>();
	}
}
