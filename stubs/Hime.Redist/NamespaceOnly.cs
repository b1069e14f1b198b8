// Stands in for the Hime parser runtime (Hime.Redist). The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace Hime.Redist
{
    internal static class NamespaceOnly
    {
    }
}
