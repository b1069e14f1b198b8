/// <summary>
/// A deep link as received: the path it names and where it came from.
/// </summary>
public class DeepLink
{
    public DeepLink(string rawPath, DeepLinkSource origin)
    {
        RawPath = rawPath;
        Origin = origin;
    }

    public string RawPath { get; private set; }

    public DeepLinkSource Origin { get; private set; }
}
