// Part of the Zenject stand-in: how long a binding keeps what it made.
namespace Zenject
{
    internal enum BindScope
    {
        Unset,
        Transient,
        Cached,
        Single,
    }
}
