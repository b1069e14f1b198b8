// Stand-in for Zenject's ActionInstaller: an installer whose bindings are a given method.
using System;

namespace Zenject
{
    public class ActionInstaller : InstallerBase
    {
        readonly Action<DiContainer> installMethod;

        public ActionInstaller(Action<DiContainer> installMethod)
        {
            this.installMethod = installMethod;
        }

        public override void InstallBindings()
        {
            installMethod(Container);
        }
    }
}
