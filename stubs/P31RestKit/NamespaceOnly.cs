// Stands in for Prime31's REST kit (P31RestKit). The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace P31RestKit
{
    internal static class NamespaceOnly
    {
    }
}
