/// <summary>
/// Read-only indexed access to a sequence of signed-byte fret values and their count.
/// </summary>
public interface IFrets
{
    sbyte this[int index] { get; }
    int Length { get; }
}
