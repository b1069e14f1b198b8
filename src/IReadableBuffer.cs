/// <summary>
/// Read side of a buffer: ReadCapacity, GetReadRegion for a requested count, then CommitRead.
/// </summary>
public interface IReadableBuffer {
    int ReadCapacity {
        get;
    }

    ArraySlice GetReadRegion(int count);

    void CommitRead(int count);
}
