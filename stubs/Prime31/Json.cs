// Stands in for Prime31's Json helper (Prime31.Json); working replacement written from its callers:
// encode writes plain values, dictionaries and lists as JSON text (via MiniJSON.Json over Newtonsoft.Json).
namespace Prime31
{
    public static class Json
    {
        public static string encode(object obj)
        {
            return MiniJSON.Json.Serialize(obj);
        }
    }
}
