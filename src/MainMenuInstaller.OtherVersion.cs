/*
 * Installs one menu manager component on a new GameObject and one navigation handler for the main
 * menu.
 */
using Zenject;

public class MainMenuInstaller : Installer<MainMenuInstaller>
{
    public override void InstallBindings()
    {
        Container.BindInterfacesAndSelfTo<MenuManager>()
            .FromNewComponentOnNewGameObject()
            .WithGameObjectName("MenuManager")
            .AsSingle();

        Container.BindInterfacesTo<MainMenuNavigationHandler>()
            .AsSingle();
    }
}
