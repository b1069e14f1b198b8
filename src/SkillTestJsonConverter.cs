/*
 * Newtonsoft converter that reads the syllabus as a JSON array whose first element is itself an
 * array, and builds the mission tree from that inner array with SkillTestSyllabusContext.ToObject.
 */
using JsonFx.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

/// <summary>
/// Converter for parsing syllabus into special objects
/// </summary>
public class SkillTestJsonConverter : CustomCreationConverter<SkillTestSyllabusContext>
{
    public SkillTestJsonConverter() { }

    public override SkillTestSyllabusContext Create(Type objectType)
    {
        return new SkillTestSyllabusContext();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JArray arr = JArray.Load(reader);

        // Only the first element is read; any later elements are ignored.
        JArray child = arr[0] as JArray;
               
        return new SkillTestSyllabusContext() { RootMission = SkillTestSyllabusContext.ToObject(child) };
    }
}
