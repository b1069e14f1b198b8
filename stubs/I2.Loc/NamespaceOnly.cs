// Stands in for the I2 localisation plugin (I2.Loc). The game's files only name the namespace (a using directive) and call
// nothing from it, so nothing of the library is rebuilt: this internal type only makes the
// namespace exist.
namespace I2.Loc
{
    internal static class NamespaceOnly
    {
    }
}
