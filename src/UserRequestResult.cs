/*
 * Describes a user search or lookup result that Newtonsoft.Json fills. Two properties have
 * explicit snake_case JSON names; the others use the library's default name matching.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using MusicRepresentations;
using Evaluation;
using Level = MissionCategory;
using SongInformation = Song;


public class UserRequestResult
{
    public string Username { get; set; }

    public string ID { get; set; }

    public bool Following { get; set; }

    [JsonProperty("is_private")]
    public bool IsPrivate { get; set; }

    /// <summary>
    /// Progress per instrument, keyed by mission category under the Level alias.
    /// </summary>
    public Dictionary<Instrument, Dictionary<Level, float>> Levels { get; set; }

    public Dictionary<Instrument, ProfileStats.InstrumentStats> Stats { get; set; }

    public List<SongInformation> History { get; set; }

    public List<SongInformation> Favorites { get; set; }

    [JsonProperty("public_uploads")]
    public List<SongInformation> PublicUploads { get; set; }
}
