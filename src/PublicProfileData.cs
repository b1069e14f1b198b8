/*
 * A data model for a public profile, read with Newtonsoft.Json. Properties without JsonProperty
 * are matched by name, which Json.NET does case-insensitively by default. Levels map each
 * instrument to a value per mission category.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Analysis;

public class PublicProfileData
{
    public string Username { get; set; }

    public string ID { get; set; }

    public bool Following { get; set; }

    [JsonProperty("is_private")]
    public bool IsPrivate { get; set; }
    public Dictionary<Instrument, Dictionary<MissionCategory, float>> Levels { get; set; }
    public Dictionary<Instrument, ProfileStats.InstrumentStats> Stats { get; set; }
    public List<Song> History { get; set; }
    public List<Song> Favorites { get; set; }

        /// <summary>
        /// Public uploads by this user.
        /// </summary>
    [JsonProperty("public_uploads")]
    public List<Song> PublicUploads { get; set; }
}
