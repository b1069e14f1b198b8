/*
 * Json.NET target types for a content collection and for an entry that pairs an id with a
 * collection's details; the serializer fills them through the public setters.
 */
using Newtonsoft.Json;

/// <summary>
/// Json.NET mapping of a collection. Properties without JsonProperty are matched by their own
/// names; Id comes from "_id".
/// </summary>
public class ContentCollection
{
    [JsonProperty("_id")]
    public string Id { get; set; }
    /// <summary>
    /// Json.NET matches these names case-insensitively by default, so a "title" key fills Title.
    /// </summary>
    public string Title { get; set; }
    public string Description { get; set; }
    public string Created { get; set; }
    public string Instrument { get; set; }
    public string Owner { get; set; }
    [JsonProperty("owner_username")]
    public string OwnerUsername { get; set; }
    public bool Public { get; set; }
    /// <summary>
    /// Origin and CollectionType are enums, which Json.NET reads by default from either the number
    /// or the member name; a string that matches no member makes deserialisation fail.
    /// </summary>
    public LineageType Origin { get; set; }
    [JsonProperty("thumb_image")]
    public string ThumbUrl { get; set; }
    [JsonProperty("cover_image")]
    public string CoverUrl { get; set; }
    [JsonProperty("featured_image")]
    public string FeaturedUrl { get; set; }
    [JsonProperty("show_title")]
    public bool ShowTitle { get; set; }
    [JsonProperty("type")]
    public CollectionType CollectionType { get; set; }
    [JsonProperty("link_target")]
    public string LinkTarget { get; set; }
}

public class ContentCollectionEntry
{
    /// <summary>
    /// Unlike ContentCollection.Id, this Id has no JsonProperty, so it binds to "id" by name rather
    /// than to "_id".
    /// </summary>
    public string Id { get; set; }
    public ContentCollection Details { get; set; }
}
