/// <summary>Base of the deserialized lesson formats that carry a format version of their own.</summary>
public abstract class VersionedStructure
{
}
