/// <summary>
/// Builds ArraySlices from arrays, either from an offset and count or from a start and end index.
/// </summary>
public static class ArraySliceExtensions
{
	public static ArraySlice Slice(this float[] data, int offset = 0, int count = int.MaxValue)
	{
		return new ArraySlice(data, offset, count);
	}

	public static ArraySlice Range(this float[] data, int start = 0, int end = int.MaxValue)
	{
		// End is exclusive, so Range(2, 6) gives offset 2 and count 4.
		return new ArraySlice(data, start, end - start);
	}
}
