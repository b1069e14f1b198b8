// Stands in for the MiniJSON form Pry.MiniJson. The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace Pry.MiniJson
{
    internal static class NamespaceOnly
    {
    }
}
