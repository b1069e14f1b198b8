/*
 * Creates one tuner connection state that every consumer reaches through its interface, while the
 * main gameplay controller and tuner history also receive the concrete type.
 */
using Zenject;

public class UIScopeForMainMenuRootUIPlaceholders : Installer<UIScopeForMainMenuRootUIPlaceholders>
{
    public override void InstallBindings()
    {
        TunerConnectionState mainConnectionState = new TunerConnectionState();
        Container.BindInstance<ITunerConnectionState>(mainConnectionState).AsSingle();

        Container.BindInstance<TunerConnectionState>(mainConnectionState).WhenInjectedInto<MainGameplayController>();
        Container.BindInstance<TunerConnectionState>(mainConnectionState).WhenInjectedInto<TunerHistory>();
    }
}
