/// <summary>
/// A deep link as received: the path it names and where it came from.
/// </summary>
public class UXUXZZA
{
    public UXUXZZA(string rawPath, FKRBeUf origin)
    {
        RawPath = rawPath;
        Origin = origin;
    }

    public string RawPath { get; private set; }

    public FKRBeUf Origin { get; private set; }
}
