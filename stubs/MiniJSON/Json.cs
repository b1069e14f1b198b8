// Stands in for MiniJSON's Json (working replacement, written from its callers): Deserialize gives the
// plain MiniJSON shapes (Dictionary<string, object>, List<object>, string, long, double, bool, null);
// Serialize writes them (and other values) back. The JSON work is handed on to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        /// <summary>Parses JSON text; null for null or malformed text, as MiniJSON answers.</summary>
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)))
                {
                    reader.DateParseHandling = DateParseHandling.None;
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    JToken token = JToken.ReadFrom(reader);
                    return ToPlain(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            using (var text = new StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(text))
            {
                Write(writer, obj);
                writer.Flush();
                return text.ToString();
            }
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in ((JObject)token).Properties())
                        dict[p.Name] = ToPlain(p.Value);
                    return dict;
                case JTokenType.Array:
                    var list = new List<object>();
                    foreach (var item in (JArray)token)
                        list.Add(ToPlain(item));
                    return list;
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    if (value is long)
                        return value;
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case JTokenType.Float:
                    return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
                case JTokenType.Boolean:
                    return (bool)((JValue)token).Value;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    var v = ((JValue)token).Value;
                    return v == null ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
            }
        }

        static void Write(JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            if (value is string || value is char)
            {
                writer.WriteValue(value.ToString());
                return;
            }
            if (value is bool)
            {
                writer.WriteValue((bool)value);
                return;
            }
            var dict = value as IDictionary;
            if (dict != null)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry e in dict)
                {
                    writer.WritePropertyName(e.Key.ToString());
                    Write(writer, e.Value);
                }
                writer.WriteEndObject();
                return;
            }
            // Any IEnumerable, sets included, is written as an array. MiniJSON writes only IList
            // values as arrays and writes other objects as their ToString text.
            var list = value as IEnumerable;
            if (list != null)
            {
                writer.WriteStartArray();
                foreach (var item in list)
                    Write(writer, item);
                writer.WriteEndArray();
                return;
            }
            if (value is float || value is double || value is decimal)
            {
                writer.WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return;
            }
            // Enums are written as their numbers, whereas MiniJSON writes an enum as a string
            // holding its name.
            if (value is Enum)
            {
                writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is IConvertible && !(value is DateTime))
            {
                writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            writer.WriteValue(value.ToString());
        }
    }
}
