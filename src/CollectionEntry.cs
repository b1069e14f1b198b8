/// <summary>
/// Pairs an identifier with the collection details it refers to.
/// </summary>
public class CollectionEntry
{
    public string Id { get; set; }
    public CollectionDetails Details { get; set; }
}
