using UnityEngine;
using Newtonsoft.Json.Converters;
using JsonFx.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

public class SkillTestSyllabusDetailTaskConverter : CustomCreationConverter<SkillTestSyllabusDetailTask>
{
    public override SkillTestSyllabusDetailTask Create(Type objectType)
    {
        return new SkillTestSyllabusDetailTask();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject child = JObject.Load(reader);

        SkillTestSyllabusDetailTask detailTask = new SkillTestSyllabusDetailTask();

        // map all the variable where the key and value matches by nanming convention or explicity.
        serializer.Populate(child.CreateReader(), detailTask);

        //now populate the parts, each part key is part_X where X can be 1, 2, 3
        int i = 1;
        JToken partToken;
        // Parts are read from part_1 upward, and reading stops at the first missing number. So
        // part_1 and part_3 yield only one part, and the list order follows the numbers.
        while(child.TryGetValue("part_" + i, out partToken))
        {
            detailTask.Parts.Add(partToken.ToObject<SkillTestSyllabusDetailTaskPart>());
            i++;
        }

        return detailTask;
    }
}
