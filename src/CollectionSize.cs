/// <summary>
/// The size of a collection's cover image.
/// </summary>
public enum CollectionSize
{
    Small,
    Medium,
    Large,
}
