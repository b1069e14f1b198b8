/// <summary>
/// Runs a native measurement on the audio engine that reads an input array and writes into an
/// output array of a given length. The public constructor allocates and pins the output array first
/// and then chains to the private one. That private constructor can then pass the same pinned array
/// to the native init and the GC handle to the base. The input array is handed to PostponeGC.
/// Result returns that output array once the native side reports it is done, and null before then,
/// so callers poll it.
/// </summary>
internal class SyncedMeasurement : NativeWrapper {
    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SyncedMeasurementInit")]
    private static extern System.UIntPtr SyncedMeasurementInit(System.UIntPtr engineHandle, float[] input, System.UIntPtr inputOffset, System.UIntPtr inputCount, float[] output, System.UIntPtr outputOffset, System.UIntPtr outputCount);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SyncedMeasurementDestroy")]
    private static extern void SyncedMeasurementDestroy(System.UIntPtr handle);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "SyncedMeasurementIsDone")]
    private static extern bool SyncedMeasurementIsDone(System.UIntPtr handle);

    private readonly float[] output;

    public SyncedMeasurement(AudioEngine engine, float[] input, int outputLength) : this(engine, input, System.Runtime.InteropServices.GCHandle.Alloc((object)new float[outputLength], System.Runtime.InteropServices.GCHandleType.Pinned), outputLength) {
    }

    private SyncedMeasurement(AudioEngine engine, float[] input, System.Runtime.InteropServices.GCHandle outputHandle, int outputLength) : base(SyncedMeasurementInit(engine.NativeHandle, input, System.UIntPtr.Zero, NativeWrapper.ToSizeT(input.Length), (float[])outputHandle.Target, System.UIntPtr.Zero, NativeWrapper.ToSizeT(outputLength)), new System.Runtime.InteropServices.GCHandle[]{outputHandle}) {
        output = (float[])outputHandle.Target;
        base.PostponeGC((object)input);
    }

    protected override void NativeDispose() {
        SyncedMeasurementDestroy(base.NativeHandle);
    }

    public float[] Result {
        get {
            if (SyncedMeasurementIsDone(base.NativeHandle)) {
                return output;
            }
            return null;
        }
    }
}
