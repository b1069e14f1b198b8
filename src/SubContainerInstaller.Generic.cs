/*
 * Registers an installer type with an outer container so its sub-container is built on first
 * resolve: a disabled child GameObject gets a GameObjectContext, the installer's bindings run in
 * it, and the installer instance resolved from it, with its marked fields injected, becomes the
 * outer binding.
 */
using UnityEngine;
using Zenject;

public abstract class SubContainerInstaller<TSystem> : SubContainerInstaller where TSystem : SubContainerInstaller<TSystem>, new()
{
    public static void BindToContainerOnComponent(DiContainer diContainer, Component parent)
    {
        var component = parent;
        var container = diContainer;
        container.Bind<TSystem>().FromMethod(context =>
        {
            var emptySystem = new TSystem();
            var go = new GameObject(emptySystem.ToString());
            go.transform.parent = component.transform;
            // Kept inactive so components added during install don't Awake until the context has
            // been injected and the object is activated.
            go.SetActive(false);
            GameObjectContext gameObjectContext = go.AddComponent<GameObjectContext>();
            gameObjectContext.AddNormalInstaller(new ActionInstaller(subContainer =>
            {
                emptySystem.InstallSubContainer(container, subContainer, go);
                subContainer.Bind<TSystem>().AsSingle();
            }));
            container.Inject(gameObjectContext);
            go.SetActive(true);
            return gameObjectContext.Container.Resolve<TSystem>();
        }).AsSingle();
    }

    public static void InstallForTest(DiContainer container, Component component)
    {
        BindToContainerOnComponent(container, component);
        container.Resolve<TSystem>().BindInstancesTo(container);
    }
}
