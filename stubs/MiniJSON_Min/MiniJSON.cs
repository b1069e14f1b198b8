// Stands in for the minified MiniJSON form (namespace MiniJSON_Min, class MiniJSON), written from its one caller
// (JSONObject): Deserialize and Serialize give and take the same plain shapes as MiniJSON's Json, to which the work
// is handed on.
namespace MiniJSON_Min
{
    public static class MiniJSON
    {
        public static object Deserialize(string json)
        {
            return global::MiniJSON.Json.Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            return global::MiniJSON.Json.Serialize(obj);
        }
    }
}
