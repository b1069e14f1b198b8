/// <summary>
/// Wraps a native resampler created for a source rate, a destination rate, a maximum input length
/// and a quality value that defaults to 2. The first three are kept as read-only properties.
/// Process passes each slice's array, offset and count straight to the native call and returns its
/// integer result unchanged. MaxInputLength is not checked against the input here. No GC handles
/// are held, and NativeDispose destroys the native object, ignoring the value the destroy call
/// returns.
/// </summary>
public class NativeResampler : NativeWrapper {
    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "ResamplerInit")]
    private static extern System.UIntPtr ResamplerInit(int sourceRate, int destinationRate, int maxInputLength, double quality);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "ResamplerDestroy")]
    private static extern System.UIntPtr ResamplerDestroy(System.UIntPtr handle);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "ResamplerProcess")]
    private static extern int ResamplerProcess(System.UIntPtr handle, float[] input, System.UIntPtr inputOffset, System.UIntPtr inputCount, float[] output, System.UIntPtr outputOffset, System.UIntPtr outputCount);

    public NativeResampler(int sourceRate, int destinationRate, int maxInputLength, double quality = 2d) : base(ResamplerInit(sourceRate, destinationRate, maxInputLength, quality), new System.Runtime.InteropServices.GCHandle[0]) {
        SourceRate = sourceRate;
        DestinationRate = destinationRate;
        MaxInputLength = maxInputLength;
    }

    protected override void NativeDispose() {
        ResamplerDestroy(base.NativeHandle);
    }

    public int SourceRate {
        get;
        private set;
    }

    public int DestinationRate {
        get;
        private set;
    }

    public int MaxInputLength {
        get;
        private set;
    }

    public int Process(ArraySlice input, ArraySlice output) {
        return ResamplerProcess(base.NativeHandle, input.Data, NativeWrapper.ToSizeT(input.Offset), NativeWrapper.ToSizeT(input.Count), output.Data, NativeWrapper.ToSizeT(output.Offset), NativeWrapper.ToSizeT(output.Count));
    }
}
