/*
 * Reads a JSON wrapper object and returns its "data" field as AlignmentMetaData only when
 * "alignerVersion" is the string "0.2". Any other version, or any error while reading, yields
 * null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

/// <summary>
/// A JSON converter which reads a top-level alignment object
/// </summary>
[System.Reflection.Obfuscation(Exclude = true)]
public class AlignmentConverter : CustomCreationConverter<AlignmentMetaData>
{
    #region public methods
    
    public override AlignmentMetaData Create(Type objectType)
    {
        throw new NotSupportedException();
    }
    
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JToken t = JToken.ReadFrom(reader);
        try
        {
            if ((string)t["alignerVersion"] != "0.2")
            {
                return null;
            }
            // If "data" is absent, t["data"] is null, and the resulting NullReferenceException is
            // caught below and returns null.
            return serializer.Deserialize<AlignmentMetaData>(t["data"].CreateReader());
        }
        catch { return null; }
    }
    #endregion
}
