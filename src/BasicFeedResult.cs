using System.Collections.Generic;

/// <summary>
/// The server's answer to a song search: the songs found.
/// </summary>
public class BasicFeedResult
{
    public List<Song> Songs { get; set; }
}
