/// <summary>
/// A readable buffer that also offers RewindRead, taking a count.
/// </summary>
public interface IReReadableBuffer : IReadableBuffer {
    void RewindRead(int count);
}
