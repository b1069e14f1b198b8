using System;
using System.Runtime.InteropServices;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// An echo canceller is used to remove what is being played from the microphone input.
    /// </summary>
    /// <remarks>
    /// <para>The CrosstalkCanceller's memory is allocated at once in its constructor. This includes a buffer to store the playback signal.</para>
    /// <para>
    /// To use the echo canceller you should continuously provide it with short segments of buffer. Lets say we collect 256 samples of buffer from the microphone and playback.
    /// Each time we have a full 256 samples we can hand them to the echo canceller for polishing. The echo canceller will handle them and return a result buffer that's 256 samples long.
    /// </para>
    /// </remarks>
    public class CrosstalkCanceller : NativeWrapper
    {
        /// <summary>
        /// Creates the memory and initializes filters required by the echo canceller in its constructor.
        /// It will process audio via push buffers of a constant size.
        /// </summary>
        /// <param name="outputFactor">Factor to multiply the output with, before the interpolation</param>
        /// <param name="frameSize">Size of the frame to be processed</param>
        /// <param name="maxDelaySamples">Max number of samples the output can be delayed</param>
        /// <returns>Handle to echo canceller instance</returns>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkCancellerInit")]
        private static extern UIntPtr CrosstalkCancellerInit(float outputFactor, int frameSize, int maxDelaySamples);
        /// <summary>
        /// Deallocates CrosstalkCanceller memory that was allocated during the constructor.
        /// </summary>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkCancellerDestroy")]
        private static extern void CrosstalkCancellerDestroy(UIntPtr instanceHandle);
        /// <summary>
        /// Set the Crosstalk Cancel Factor that will be used the next time the CrosstalkCancellerProcess is called 
        /// if no Crosstalk will be used.
        /// </summary>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkSetCancelFactor")]
        private static extern void CrosstalkSetCancelFactor(UIntPtr instanceHandle, float cancelFactor);
        /// <summary>
        /// Return the current Crosstalk Cancel Factor.
        /// </summary>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkGetCancelFactor")]
        private static extern float CrosstalkGetCancelFactor(UIntPtr instanceHandle);
        /// <summary>
        /// Set the Crosstalk Cancel Factor that will be used if Cancelling Crosstalk with mic mimnus CT
        /// instead of adding CT (guitar) signal.
        /// </summary>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkSetCancelFactorForRmsMicMinusCT")]
        private static extern void CrosstalkSetCancelFactorForRmsMicMinusCT(UIntPtr instanceHandle, float cancelFactor);
        /// <summary>
        /// Cancels out the playBuf from the recordingBuf, using adaptive filtering algorithm. 
        /// The filter will adapt itself to the characteristics of the playback when it encounters similar sounds
        /// again in recordingBufs. The adaptation speed is controlled somewhat by convergence parameter mu.
        /// </summary>
        /// <returns>The estimated correlation factor of the microphone input</returns>
        [DllImport("PrivarenDSP", EntryPoint = "CrosstalkCancellerProcess")]
        private static extern float CrosstalkCancellerProcess(
            UIntPtr instanceHandle, 
            float[] micBuffer,
            UIntPtr micElementCount,
            UIntPtr micOffset,
            float[] ctBuffer,
            UIntPtr ctElementCount,
            UIntPtr ctOffset,
            float[] outputDelayTimeInSamples,
            UIntPtr outputDelayElementCount,
            UIntPtr outputDelayOffset
            );

        /// <summary>
        /// The native handle is created before the base constructor runs, and no managed buffers
        /// are pinned for this instance.
        /// </summary>
        public CrosstalkCanceller(float outputFactor, int frameSize, int maxDelaySamples)
        : base(CrosstalkCancellerInit(outputFactor, frameSize, maxDelaySamples), new GCHandle[0])
        {

        }

        // IDispoable implementation
        protected override void NativeDispose()
        {
            // Frees the native memory allocated in the constructor; the handle must not be used
            // after this.
            CrosstalkCancellerDestroy(NativeHandle);
        }

        public void setCrosstalkCancelFactor(float cancelFactor)
        {
            CrosstalkSetCancelFactor(NativeHandle, cancelFactor);
        }

        public float getCrosstalkCancelFactor()
        {
            return CrosstalkGetCancelFactor(NativeHandle);
        }

        public void setCrosstalkCancelFactorForRmsMicMinusCT(float cancelFactor)
        {
            CrosstalkSetCancelFactorForRmsMicMinusCT(NativeHandle, cancelFactor);
        }

        /// <summary>
        /// Cancels crosstalk buffer from sampled microphone data.
        /// </summary>
        public float Cancel(
            ArraySlice micSlice,
            ArraySlice ctSlice,
            ArraySlice outputDelaysSlice
        )
        {
            var returnValue = CrosstalkCancellerProcess(
                NativeHandle,
                micSlice.Data,
                ToSizeT(micSlice.Count),
                ToSizeT(micSlice.Offset),
                ctSlice.Data,
                ToSizeT(ctSlice.Count),
                ToSizeT(ctSlice.Offset),
                outputDelaysSlice.Data,
                ToSizeT(outputDelaysSlice.Count),
                ToSizeT(outputDelaysSlice.Offset)
            );
            return returnValue;
        }
    }

}
