// Stand-in for Zenject's MonoInstaller<TDerived>: a MonoInstaller named after its own type.
namespace Zenject
{
    public class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived>
    {
    }
}
