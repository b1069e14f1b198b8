/// <summary>
/// A read-write buffer whose reads can also be rewound.
/// </summary>
public interface IReRWBuffer : IRWBuffer, IReReadableBuffer, IReWritableBuffer {
}
