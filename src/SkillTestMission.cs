/*
 * One node of the skill-test mission tree, filled from a JSON object by Newtonsoft through
 * matching names or JsonProperty attributes. Children is never read from JSON;
 * SkillTestSyllabusContext.ToObject links the nodes into it.
 */
using JsonFx.Serialization;
using Newtonsoft.Json;
using System.Collections.Generic;

public class SkillTestMission
{
    [JsonIgnore]
    public List<SkillTestMission> Children = new List<SkillTestMission>();

    public string Id { set; get; }
    public string Category { set; get; }

    public float Completion { set; get; }

    public bool Locked { set; get; }

    [JsonProperty("max_stars")]
    public int MaxStars { set; get; }

    public string Title { set; get; }

    [JsonProperty("has_songs")]
    public bool HasSongs { set; get; }

    public int Stars { set; get; }

    public int Gold { set; get; }

    public string Badge { set; get; }

    [JsonProperty("details")]
    public List<SkillTestSyllabusDetailTask> Tasks { set; get; }

    /// <summary>
    /// Yields lazily in pre-order: this node first, then each child's whole subtree in list order.
    /// </summary>
    public IEnumerable<SkillTestMission> EnumerateAllMissions()
    {
        yield return this;
        foreach (SkillTestMission child in this.Children)
        {
            foreach (SkillTestMission item in child.EnumerateAllMissions())
            {
                yield return item;
            }
        }
    }
}
