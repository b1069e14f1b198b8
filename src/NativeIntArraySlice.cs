/// Helpers for passing array slices to C-layer as part of a CallXXXNativeArgs structs
/// NOT FOR GENERAL USE, ONLY AS PART OF THE NATIVEINTEROP MECHANICS
public struct NativeIntArraySlice
{
    readonly int[] Array;
    readonly System.UIntPtr Offset;
    readonly System.UIntPtr ValuesCount;

    /// <summary>
    /// Offset defaults to 0 and the count to the array length, or 0 for a null array; values are
    /// not checked against the length.
    /// </summary>
    public NativeIntArraySlice(int[] Array, int? Offset = null, int? ValuesCount = null)
    {
        this.Array = Array;
        this.Offset = NativeWrapper.ToSizeT(Offset.HasValue ? Offset.Value : 0);
        this.ValuesCount = NativeWrapper.ToSizeT(ValuesCount.HasValue ? ValuesCount.Value : (Array != null) ? Array.Length : 0);
    }

    // Implicitly convert from int[] to NativeArraySlice
    public static implicit operator NativeIntArraySlice(int[] Array)
    {
        return new NativeIntArraySlice(Array);
    }
}
