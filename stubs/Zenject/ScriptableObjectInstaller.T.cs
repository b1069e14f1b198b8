// Stand-in for Zenject's ScriptableObjectInstaller<TDerived>: a ScriptableObjectInstaller named after its own type.
namespace Zenject
{
    public class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
