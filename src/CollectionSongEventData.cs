/*
 * Serializable event payload, derived from KIZCSYB, carrying a title and a collection id.
 */
using System;

[Serializable]
public class CollectionSongEventData : KIZCSYB
{
    public CollectionSongEventData() : base()
    {

    }

    public string Title { get; set; }

    public string CollectionId { get; set; }
}
