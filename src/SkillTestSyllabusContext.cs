/*
 * Holds the root of the mission tree built by SkillTestJsonConverter, plus views over it. ToObject
 * walks a JSON array: each object becomes a mission attached under the previous object, so
 * consecutive objects form a chain, and the first object is the returned root.
 */
using JsonFx.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[JsonConverter(typeof(SkillTestJsonConverter))]
public class SkillTestSyllabusContext
{
    public SkillTestMission RootMission { get; set; }

    //get the total list
    [JsonIgnore]
    public IEnumerable<SkillTestMission> AllMissions => RootMission.EnumerateAllMissions();

    //return all leaf nodes that are not locked
    [JsonIgnore]
    public IEnumerable<SkillTestMission> HomeworkMissions => AllMissions.Where(mission => mission.HasSongs && !mission.Locked);


    public static SkillTestMission ToObject(JArray node)
    {
        SkillTestMission root = null;
        SkillTestMission current = null;

        foreach (JToken child in node)
        {
            if (child is JObject)
            {
                SkillTestMission missionChild = child.ToObject<SkillTestMission>();
                if (root == null)
                {
                    root = missionChild;
                    current = missionChild;
                }
                else
                {
                    current.Children.Add(missionChild);
                    current = missionChild;
                }
            }
            else if (child is JArray)
            {
                // Each element of a nested array is parsed as its own subtree and hung under the
                // latest object, which stays current; for [A, B, [[C], [D]]], B is A's child and C
                // and D are B's children.
                foreach (JToken token in child)
                {
                    var curr = ToObject(token as JArray);
                    current.Children.Add(curr);
                }
            }
            else
            {
                //irrelevant
            }
        }

        // Null when the array holds no JSON object.
        return root;
    }
}
