/// <summary>
/// A deep link as received: the path it names and where it came from.
/// </summary>
public class DeepLink
{
    public DeepLink(string rawPath, FKRBeUf origin)
    {
        RawPath = rawPath;
        Origin = origin;
    }

    public string RawPath { get; private set; }

    public FKRBeUf Origin { get; private set; }
}
