// Stand-in for Zenject's InstallerBase: a plain-class installer; the container is injected, then InstallBindings runs.
namespace Zenject
{
    public abstract class InstallerBase
    {
        [Inject]
        DiContainer container = null;

        protected DiContainer Container
        {
            get { return container; }
        }

        public virtual bool IsEnabled
        {
            get { return true; }
        }

        public abstract void InstallBindings();
    }
}
