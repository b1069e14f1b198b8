using System.Collections.Generic;

/// <summary>
/// The server's answer to a username search: the matching names.
/// </summary>
public class UsernameSearchResult
{
    public List<string> Usernames { get; set; }
}
