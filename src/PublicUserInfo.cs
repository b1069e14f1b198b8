using Newtonsoft.Json;

/// <summary>
/// What the server tells about another user, e.g. a song's owner ("owner_data").
/// </summary>
public class PublicUserInfo
{
    [JsonProperty("_id")] public string UserId { get; set; }
    [JsonProperty("username")] public string Username { get; set; }
    [JsonProperty("is_private")] public bool IsProfilePrivate { get; set; }
    [JsonProperty("is_bonded")] public bool IsBondedToCurrentUser { get; set; }
}
