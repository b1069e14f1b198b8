/// <summary>
/// Exposes an sbyte array as IFrets without copying; both the indexer and Length read the array it
/// wraps.
/// </summary>
public struct TempFrets : IFrets
{
    readonly sbyte[] frets;

    public TempFrets(sbyte[] frets)
    {
        this.frets = frets;
    }

    public sbyte this[int index]
    {
        get { return frets[index]; }
    }

    public int Length
    {
        get { return frets.Length; }
    }
}
