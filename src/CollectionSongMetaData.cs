/*
 * Song metadata extended with a title and the identifier of its collection.
 */
using System;


[Serializable]
public class CollectionSongMetaData : SongMetaDataBase
{
	public string Title { get; set; }

	public string CollectionId { get; set; }
}
