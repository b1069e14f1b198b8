// Stand-in for Zenject's Installer<TDerived>: a plain-class installer that can install itself into a container.
namespace Zenject
{
    public abstract class Installer<TDerived> : InstallerBase where TDerived : Installer<TDerived>
    {
        public static void Install(DiContainer container)
        {
            container.Install<TDerived>();
        }
    }
}
