/*
 * Maps the JSON for song results and a mission hierarchy onto plain objects through custom
 * Newtonsoft converters. GFEventResult reads its scalar fields normally, then gathers numbered
 * part_N entries into Parts. The mission payload is a nested array that BuildMissionTree turns
 * into a tree of MissionResult nodes, which Descend walks depth-first for AllMissions and
 * HomeworkMissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

/// <summary>
/// Parts is ignored by the serializer and is filled only by HomeworkResultConverter.
/// </summary>
[JsonConverter(typeof(HomeworkResultConverter))]
public class GFEventResult
{
    public GFEventResult()
    {
        Parts = new List<PartResult>();
    }
    [JsonProperty("sid")]
    public string SongId { get; set; }
    public string Title { get; set; }
    [JsonProperty("max_stars")]
    public int MaxStars { get; set; }
    [JsonProperty("no_data")]
    public bool NoData { get; set; }
    public float Completion { get; set; }
    public int Stars { get; set; }

    public bool Gold { get; set; }

    [JsonIgnore]
    public List<PartResult> Parts;

}

public class HomeworkResultConverter : CustomCreationConverter<GFEventResult>
{
    /// <summary>
    /// Create is never used because ReadJson is overridden and builds the object itself.
    /// </summary>
    public override GFEventResult Create(Type objectType)
    {
        throw new NotImplementedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        JObject jsonObject = JObject.Load(reader);

        GFEventResult eventResult = new GFEventResult();
        // Populate fills the existing object's properties from the loaded JSON.
        serializer.Populate(jsonObject.CreateReader(), eventResult);

        JToken nextPart;
        int i = 1;
        // Reads part_1, part_2 and so on until the first missing index, so a gap drops every later
        // part.
        while (jsonObject.TryGetValue("part_" + i, out nextPart))
        {
            eventResult.Parts.Add(nextPart.ToObject<PartResult>());
            i++;
        }

        return eventResult;
    }
}

public class PartResult
{
    public int Stars { get; set; }

    public Boolean Gold { get; set; }
}

[JsonConverter(typeof(MissionsConverter))]
public class GuitarFreaksMissionCollection
{
    public MissionResult RootMission { get; set; }

    [JsonIgnore]
    public IEnumerable<MissionResult> AllMissions { get { return RootMission.Descend(); } }

    [JsonIgnore]
    public IEnumerable<MissionResult> HomeworkMissions { 
        get {
            // Filtered lazily, so each enumeration rewalks the tree and reflects current Locked
            // values.
            return AllMissions.Where(m => m.HasSongs && !m.Locked);
        }
    }

    /// <summary>
    /// Consecutive objects form a chain, each becoming a child of the previous one; a nested array
    /// holds arrays, each built into a subtree attached to the current mission. Example: [A, B,
    /// [[C, D], [E]]] gives root A, child B, and under B both C (with child D) and E. The first
    /// element must be an object, and elements that are neither object nor array are skipped.
    /// </summary>
    public static MissionResult BuildMissionTree(JArray missions)
    {
        MissionResult root = null;
        MissionResult current = null;

        foreach (var m in missions)
        {
            if (m is JObject) 
            {
                var newMission = m.ToObject<MissionResult>();
                if (root == null) {
                    root = newMission;
                    current = newMission;
                } else {
                    current.Children.Add(newMission);
                    current = newMission;
                }
            }
            else if (m is JArray) 
            {
                foreach (var childMission in (JArray) m)
                {
                    var newMissions = BuildMissionTree((childMission as JArray));
                    current.Children.Add(newMissions);
                }
            }
        }

        return root;
    }
}

public class MissionsConverter : CustomCreationConverter<GuitarFreaksMissionCollection>
{
    public override GuitarFreaksMissionCollection Create(Type objectType)
    {
        throw new NotImplementedException();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // The mission array is taken from the first element of the outer array.
        JArray jsonObject = JArray.Load(reader);
        var c = jsonObject[0] as JArray;
        return new GuitarFreaksMissionCollection { RootMission = GuitarFreaksMissionCollection.BuildMissionTree(c) };
    }
}

public class MissionResult 
{
    [JsonIgnore] 
    public List<MissionResult> Children = new List<MissionResult>();

    public string Id { get; set; }
    public string Category { get; set; }
    public float Completion { get; set; }
    public bool Locked { get; set; }
    [JsonProperty("max_stars")]
    public int MaxStars { get; set; }
    public string Title { get; set; }
    [JsonProperty("has_songs")]
    public bool HasSongs { get; set; }
    public int Stars { get; set; }
    public int Gold { get; set; }
    public string Badge { get; set; }
    [JsonProperty("details")]
    public List<GFEventResult> Tasks { get; set; }

    /// <summary>
    /// Yields missions in pre-order, each parent before its children and children in list order.
    /// </summary>
    public IEnumerable<MissionResult> Descend() {
        yield return this;
        foreach (var child in Children) {
            foreach (var descendent in child.Descend()) {
                yield return descendent;
            }
        }
    }
}
