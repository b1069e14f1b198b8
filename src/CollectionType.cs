/// <summary>
/// The kind of a collection: a list of chosen songs, one filled by a rule, a link that opens
/// somewhere else, or a custom one.
/// </summary>
public enum CollectionType
{
    Regular,
    Smart,
    Link,
    Custom
}
