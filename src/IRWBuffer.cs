/// <summary>
/// A buffer one side writes and the other side reads, e.g. a ring buffer between the audio
/// thread and the game.
/// </summary>
public interface IRWBuffer : IReadableBuffer, IWritableBuffer {
}
