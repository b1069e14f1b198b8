// Stands in for JsonFx (JsonFx.Json). The game's files call nothing from it: two kept files import the namespace
// beside Newtonsoft.Json and mean Newtonsoft's JsonReader, and three pages alias `JsonFx.Json.JsonReader` without
// using the alias. So nothing of the library is rebuilt: the internal type makes the namespace exist, and
// JsonReader is an empty namespace that the alias can name (a JsonReader class here would make the other two
// files' JsonReader ambiguous).
namespace JsonFx.Json
{
    internal static class NamespaceOnly
    {
    }
}

namespace JsonFx.Json.JsonReader
{
    internal static class NamespaceOnly
    {
    }
}
