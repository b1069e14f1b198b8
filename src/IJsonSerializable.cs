/// <summary>
/// Marks a class that is exchanged with native code as JSON (Json.NET, by its public
/// properties); NativeObservable.ForJsonSerializable accepts only such types.
/// </summary>
public interface IJsonSerializable
{
}
