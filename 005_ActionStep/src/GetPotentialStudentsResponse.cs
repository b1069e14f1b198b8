using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>The server's answer to /usernames: the usernames that match the searched text.</summary>
public class GetPotentialStudentsResponse
{
    [JsonProperty("usernames")]
    public List<string> Usernames { get; set; }
}
