// Stands in for the MiniJSON form MiniJSON_Min. The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace MiniJSON_Min
{
    internal static class NamespaceOnly
    {
    }
}
