/// <summary>
/// Write side of a buffer: WriteCapacity, GetWriteRegion for a requested count, then CommitWrite.
/// </summary>
public interface IWritableBuffer {
    int WriteCapacity {
        get;
    }

    ArraySlice GetWriteRegion(int count);

    void CommitWrite(int count);
}
