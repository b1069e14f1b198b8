using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using UnityEngine;

public class AlignmentMetaDataConverter : CustomCreationConverter<AlignmentMetaData>
{

    /// <summary>
    /// Never used, because ReadJson builds and populates the instance itself.
    /// </summary>
    public override AlignmentMetaData Create(Type objectType)
    {
        throw new NotSupportedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,  JsonSerializer serializer) {
        JToken jArr = JToken.ReadFrom(reader);
        try {
             // This is only reading alignerVersion 0.2.
             if((string) jArr["alignerVersion"] != "0.2")
                return null;
            
            // The payload sits under "data", beside the version field; read without this converter,
            // through the type's own constructor.
            return jArr["data"].ToObject<AlignmentMetaData>();
        } catch {
            return null;
        }
    }
}
