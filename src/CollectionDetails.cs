/*
 * Collection record read with Newtonsoft.Json. JsonProperty attributes map keys such as "_id",
 * "cover_image" and "show_title" onto properties; the rest match by their own names under the
 * serializer's default case-insensitive matching.
 */
using Newtonsoft.Json;

public class CollectionDetails
{
    [JsonProperty("_id")]
    public string Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }

    public string Created { get; set; }
    public string Instrument { get; set; }

    public string Owner { get; set; }
    [JsonProperty("owner_username")]
    public string OwnerUsername { get; set; }
    [JsonProperty("owner_data")]
    public PublicUserInfo OwnerData { get; set; }

    public bool Public { get; set; }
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
    [JsonProperty("reference_id")]
    public string ReferenceId { get; set; }
}
