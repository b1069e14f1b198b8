/*
 * One song task in a mission's details. SkillTestSyllabusDetailTaskConverter maps the ordinary
 * fields through Newtonsoft and fills Parts from the keys part_1, part_2 and onward.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

[JsonConverter(typeof(SkillTestSyllabusDetailTaskConverter))]
public class SkillTestSyllabusDetailTask
{
    [JsonIgnore]
    public List<SkillTestSyllabusDetailTaskPart> Parts = new List<SkillTestSyllabusDetailTaskPart>();

    [JsonProperty("sid")]
    public string SongId { set; get; }

    public string Title { set; get; }

    [JsonProperty("max_stars")]
    public int MaxStars { set; get; }

    [JsonProperty("no_data")]
    public bool NoData { set; get; }

    public float Completion { set; get; }

    public int Stars { set; get; }

    public bool Gold { set; get; }
}
