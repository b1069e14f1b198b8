/*
 * Holds a list of songs in one wrapper object.
 */
using System.Collections.Generic;

public class SongList
{
    public List<ApiSong> Songs { get; set; }
}
