using System;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;

/// <summary>
/// Json converter for an enum whose values carry [XmlEnum] names (the MusicXML library's enums):
/// a value is written as its XmlEnum name, e.g. KindValue's "major", and read back from that name
/// or from the value's own name. Values without an XmlEnum attribute use their own name.
/// </summary>
public class XmlEnumAttributeConverter<T> : JsonConverter where T : struct
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(T);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(XmlName((T)value));
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType != JsonToken.String)
        {
            throw new JsonSerializationException($"Unexpected JsonToken type {reader.TokenType} for {typeof(T).Name} conversion.");
        }
        string text = (string)reader.Value;
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            if (XmlName(value) == text)
            {
                return value;
            }
        }
        foreach (T value in Enum.GetValues(typeof(T)))
        {
            if (value.ToString() == text)
            {
                return value;
            }
        }
        throw new JsonSerializationException($"'{text}' is no {typeof(T).Name}");
    }

    static string XmlName(T value)
    {
        string name = value.ToString();
        FieldInfo field = typeof(T).GetField(name);
        if (field != null)
        {
            var attributes = (XmlEnumAttribute[])field.GetCustomAttributes(typeof(XmlEnumAttribute), false);
            if (attributes.Length > 0 && attributes[0].Name != null)
            {
                return attributes[0].Name;
            }
        }
        return name;
    }
}
