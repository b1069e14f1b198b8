/// <summary>
/// Read-only access to fret values.
/// </summary>
public interface IFrets
{
    sbyte this[int index] { get; }

    int Length { get; }
}

/// <summary>
/// Fret values backed by an array.
/// </summary>
public struct TempFrets : IFrets
{
    private readonly sbyte[] frets;

    public TempFrets(sbyte[] frets)
    {
        // Stores the array reference without copying it, so later changes to the caller's array
        // show through this struct.
        this.frets = frets;
    }

    /// <summary>
    /// Indexes the stored array directly, so an out-of-range index throws from the array itself.
    /// </summary>
    public sbyte this[int index]
    {
        get { return frets[index]; }
    }

    public int Length
    {
        get { return frets.Length; }
    }
}
