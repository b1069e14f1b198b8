/*
 * Builds the AR sub-container: four services, each bound once with its interfaces, which the
 * marked fields expose outward after the installer is resolved.
 */
using Zenject;

[ZenjectAllowDuringValidation]
public class ARManagerInstaller : SubContainerInstaller<ARManagerInstaller>
{
    [BindBySelf]
    ARNoteUpdater arNoteUpdater;
    [BindBySelf]
    ARSupport arSupport;
    [BindBySelf]
    AREnvironmentAssets arEnvironmentAssets;
    [BindBySelf]
    ARSessionTracker arSessionTracker;

    protected override void InstallSubContainer(DiContainer outerContainer, DiContainer subContainer, UnityEngine.GameObject subContainerObject)
    {
        // NonLazy makes the note updater exist as soon as the sub-container starts, even if
        // nothing requests it.
        subContainer.BindInterfacesAndSelfTo<ARNoteUpdater>().AsSingle().NonLazy();
        subContainer.BindInterfacesAndSelfTo<ARSupport>().AsSingle();
        subContainer.BindInterfacesAndSelfTo<AREnvironmentAssets>().AsSingle();
        subContainer.BindInterfacesAndSelfTo<ARSessionTracker>().AsSingle();
    }
}
