using Privaren;

namespace Privaren.Analysis
{
    /// <summary>
    /// Frames audio into blocks of FrameSize every FrameHop samples for the estimator, so every
    /// frame passes its size check.
    /// </summary>
    public class CMJChordEstimateProcessor : FixedFrameSizeProcessor
    {
        /// <summary>
        /// Initialize the CMJChordEstimateProcessor with the given CMJChordEstimator instance.
        /// </summary>
        public CMJChordEstimateProcessor(CMJChordEstimator estimator) : base(estimator.Params.FrameSize, estimator.Params.FrameHop)
        {
            this.estimator = estimator;
        }

        /// <summary>
        /// Process one frame of chord estimation.
        /// </summary>
        protected override void ProcessFrame(ArraySlice frame)
        {
            this.estimator.ProcessOneFrame(frame);
        }

        private readonly CMJChordEstimator estimator;
    }
}
