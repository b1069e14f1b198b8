/*
 * Json.NET model of a titled group of collections, with its pages and the display type its grid
 * cells use.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

public class CollectionGroup
{
    [JsonProperty("_id")]
    public string Id { get; set; }

    public string Title { get; set; }

    [JsonProperty("page_ids")]
    public List<CollectionPage> Pages { get; set; }

    [JsonProperty("display_type")]
    public CollectionDisplayType DisplayType { get; set; }
    
    public List<Collection> Collections { get; set; }
}
