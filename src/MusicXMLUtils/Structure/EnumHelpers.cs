// Part of the game's MusicXML class library: enum helpers for the XmlEnum names.
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace MusicXMLUtils.Structure
{
    public static class EnumHelpers
    {
        /// <summary>The enum value of the given name; Enum.Parse's ArgumentException for an unknown name.</summary>
        public static TEnum ParseEnum<TEnum>(this string value, bool ignoreCase = false) where TEnum : struct
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value, ignoreCase);
        }

        /// <summary>The name an enum value has in the document (its XmlEnum name, or its own name).</summary>
        public static string GetXmlEnumAttributeValueFromEnum<TEnum>(TEnum value) where TEnum : struct
        {
            string name = value.ToString();
            FieldInfo field = typeof(TEnum).GetField(name);
            if (field == null)
            {
                return name;
            }
            var attributes = (XmlEnumAttribute[])field.GetCustomAttributes(typeof(XmlEnumAttribute), false);
            return attributes.Length > 0 && attributes[0].Name != null ? attributes[0].Name : name;
        }
    }
}
