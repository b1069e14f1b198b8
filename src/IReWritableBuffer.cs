/// <summary>
/// A writable buffer that the buffer helpers may also treat as a rewindable one; it adds no
/// members of its own to IWritableBuffer.
/// </summary>
public interface IReWritableBuffer : IWritableBuffer {
}
