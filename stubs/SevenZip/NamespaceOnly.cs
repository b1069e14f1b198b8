// Stands in for the SevenZip LZMA SDK. The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace SevenZip
{
    internal static class NamespaceOnly
    {
    }
}
