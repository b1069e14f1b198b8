/*
 * Owns a native FFT object built for one transform size and runs forward and inverse real
 * transforms on a float array through the native DSP library. Both calls pass the array from
 * offset zero, with the count fixed at the size given to the constructor whatever the array's
 * length. NativeDispose destroys the native object.
 */
namespace Drasaren.FFT {
    public class FFTHandle : NativeWrapper {
        private readonly int size;

        [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "FFTInit")]
        internal static extern System.UIntPtr FFTInit(int size);

        [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "FFTDestroy")]
        internal static extern void FFTDestroy(System.UIntPtr handle);

        [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "FFTForwardReal")]
        internal static extern void FFTForwardReal(System.UIntPtr handle, float[] data, System.UIntPtr offset, System.UIntPtr count);

        [System.Runtime.InteropServices.DllImport("PrivarenDSP", EntryPoint = "FFTInverseReal")]
        internal static extern void FFTInverseReal(System.UIntPtr handle, float[] data, System.UIntPtr offset, System.UIntPtr count);

        /// <summary>
        /// No GC handles are given to the base, because this wrapper holds on to no managed arrays
        /// between calls.
        /// </summary>
        public FFTHandle(int size) : base(FFTInit(size), new System.Runtime.InteropServices.GCHandle[0]) {
            this.size = size;
        }

        protected override void NativeDispose() {
            FFTDestroy(base.NativeHandle);
        }

        /// <summary>
        /// Builds a new native object on every call; nothing is cached or shared between callers.
        /// </summary>
        public static FFTHandle GetInstance(int size) {
            return new FFTHandle(size);
        }

        public void RealFFT(float[] data) {
            FFTForwardReal(base.NativeHandle, data, System.UIntPtr.Zero, NativeWrapper.ToSizeT(size));
        }

        public void InverseRealFFT(float[] data) {
            FFTInverseReal(base.NativeHandle, data, System.UIntPtr.Zero, NativeWrapper.ToSizeT(size));
        }
    }
}
