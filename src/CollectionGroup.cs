/*
 * A titled group of collections read from JSON; its DisplayType sets the image size and URL that
 * each grid row uses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class CollectionGroup
{
	[JsonProperty("_id")]
	public string Id { get; set; }

	public string Title { get; set; }

	[JsonProperty("page_ids")]
	public List<SongPageType> Pages { get; set; }

	[JsonProperty("display_type")]
	public CollectionSize DisplayType { get; set; }

	public List<CollectionEntry> Collections { get; set; }
}
