using System;
using System.Runtime.InteropServices;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Pitch tracking algorithm. Gets as input one analysis frame at a time, and outputs the most probable pitch
    /// curve points of those received frames, backtracked from the latest frame.
    /// </summary>
    public class PitchTracker : NativeWrapper
    {
        /// <summary>
        /// The number of frames backtracking from which the calling code will start to get actual pitch curve points.
        /// </summary>
        public const int numBacktrackingFrames = 10;

        internal const float DriftSeconds = 0.1f;

        internal const float RecordingFrameCrossCorrelationFactor = 2f;

        /// <summary>
        /// Returns an opaque native handle that the base wrapper owns; NativeDispose must release
        /// it exactly once.
        /// </summary>
        [DllImport("PrivarenDSP")] 
        static extern System.UIntPtr PitchTracker_Init(float driftSeconds, int transformSize, int datastreamSizeFrames, float drift, float recordingFrameCrossCorrelationFactor);
        
        [DllImport("PrivarenDSP")] 
        static extern void PitchTracker_Destroy(UIntPtr obj);

        [DllImport("PrivarenDSP")]
        static extern void PitchTracker_GetBacktrackedPitchCurveInLatestFrames(UIntPtr obj, int[] outFilterGridIndices, UIntPtr outStartIndices, UIntPtr outEndIndices);

        [DllImport("PrivarenDSP")]
        static extern void PitchTracker_SetFunnelPriorParameters(UIntPtr obj, int timeMainPeak, int frequencyMainPeak, float width);

        [DllImport("PrivarenDSP")]
        static extern void PitchTracker_ProcessNewFrame(UIntPtr obj, float[] analysisFrame, UIntPtr analysisFrameStart, UIntPtr analysisFrameEnd);

        /// <summary>
        /// The caller's drift goes in as the first argument, and the DriftSeconds constant is
        /// passed separately as the drift parameter.
        /// </summary>
        public PitchTracker(float driftSeconds, int transformBinCount)
            : base(PitchTracker_Init(driftSeconds, transformBinCount, numBacktrackingFrames, DriftSeconds, RecordingFrameCrossCorrelationFactor), new GCHandle[0])
        {
        }

        protected override void NativeDispose()
        {
            PitchTracker_Destroy(NativeHandle);
        }
		
		/// <summary>
		/// Fills the whole array from index 0; its length tells the native side how many grid
		/// indices to write.
		/// </summary>
		public void GetBacktrackedPitchCurveInLatestFrames(int[] outFilterGridIndices)
		{
			PitchTracker_GetBacktrackedPitchCurveInLatestFrames(NativeHandle, outFilterGridIndices, UIntPtr.Zero, ToSizeT(outFilterGridIndices.Length));
		}

        public void SetFunnelPriorParameters(int timeMainPeak, int frequencyMainPeak, float width)
        {
            PitchTracker_SetFunnelPriorParameters(NativeHandle, timeMainPeak, frequencyMainPeak, width);
        }

        /// <summary>
        /// The entire array is passed as one frame, from index 0 to its length.
        /// </summary>
        public void ProcessNewFrame(float[] analysisFrame)
        {
            PitchTracker_ProcessNewFrame(NativeHandle, analysisFrame, UIntPtr.Zero, ToSizeT(analysisFrame.Length));
        }
    }
}
