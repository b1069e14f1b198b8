/// <summary>
/// A deep link as received: the path it names and where it came from.
/// </summary>
public class UXUXZZA
{
    public UXUXZZA(string path, FKRBeUf origin)
    {
        Path = path;
        Origin = origin;
    }

    public string Path { get; private set; }

    public FKRBeUf Origin { get; private set; }
}
