/*
 * A Newtonsoft.Json converter that writes a TimeSpan in its default string form. It reads a
 * TimeSpan back from a string, float or integer token.
 */
using Newtonsoft.Json;
using System;
using Privaren.Utilities;

public class TimeSpanJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        if (value is TimeSpan)
        {
            var timespan = (TimeSpan)value;
            // Serializing the ToString result emits a JSON string rather than an object with
            // fields.
            serializer.Serialize(writer, timespan.ToString());
        }
        else
        {
            throw new Exception("Expected TimeSpan object value for JsonConverter");
        }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Numeric tokens are accepted as well as strings. The InterpretAsTimeSpan extension
        // decides how each raw value maps to a TimeSpan, and an unparsable value throws.
        if (reader.TokenType == JsonToken.String || reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer)
        {
            var maybe = reader.Value.InterpretAsTimeSpan();
            if (maybe.HasValue)
                return maybe.Value;
            else
                throw new JsonSerializationException($"Could not parse TimeSpan from {reader.Value}, token type {reader.TokenType}");
        }
        else
        {
            throw new JsonSerializationException($"Unexpected JsonToken type {reader.TokenType} for TimeSpan");
        }
    }

    public override bool CanConvert(Type objectType)
    {
        return typeof(TimeSpan) == objectType;
    }
}
