/*
 * Registers two native helper objects as IDisposable, the contract Zenject collects to dispose
 * objects at container teardown.
 */
using Zenject;
using System;

public class NativeDebugInstaller : Installer<NativeDebugInstaller>
{
    public override void InstallBindings()
    {
        base.Container.Bind<IDisposable>().FromInstance(new NativeDebug());
        base.Container.Bind<IDisposable>().FromInstance(new NativeLogging());
    }
}
