using Drasaren.DSPUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MusicXMLUtils.Structure;
using Privaren;

namespace Privaren.Analysis
{
    /// <summary>
    /// Pre-configured wrapper class for real-time chord estimation according to Cho & Bello "On the Relative Importance of Individual Components of Chord Recognition Systems".
    /// </summary>
    /// <remarks>
    /// This temporary API is in the process of being normalized to match the rest of the Frequency Estimation API.
    /// Right now it assumes chroma and template matching with hidden Markov modeling so any function names should not be taken as final.
    /// The API will also be made more generic to support other chroma weighting functions and pitch to chroma projection procedures.
    /// while the general architecture will remain the same.
    /// </remarks>
    public class CMJChordEstimator : NativeWrapper
    {
        /// <summary>
        /// The parameters the estimator was created with.
        /// </summary>
        public readonly Parameters Params;

        /// <summary>
        /// Returns an opaque native handle. It must be released once with
        /// ChromaChordEstimatorDestroy, which NativeDispose does.
        /// </summary>
        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorInit")]
        private static extern UIntPtr ChromaChordEstimatorInit(double sampleRate, int frameSize, int frameHop, double profileVsTransitionWeight, double restLikelihood, double restToChordLikelihood, double chordToRestLikelihood, double emphasizeChordChangesOnSalienceChanges);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorDestroy")]
        private static extern void ChromaChordEstimatorDestroy(UIntPtr estimator);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorProcessOneFrame")]
        private static extern void ChromaChordEstimatorProcessOneFrame(UIntPtr estimator, float[] data, UIntPtr offset, UIntPtr count);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorEstimateChords")]
        private static extern UIntPtr ChromaChordEstimatorEstimateChords(UIntPtr estimator);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorResultsDestroy")]
        private static extern void ChromaChordEstimatorResultsDestroy(UIntPtr results);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorGetResultChordsCount")]
        private static extern int ChromaChordEstimatorGetResultChordsCount(UIntPtr results);

        [DllImport("PrivarenDSP", EntryPoint = "ChromaChordEstimatorGetChordEstimates")]
        private static extern void ChromaChordEstimatorGetChordEstimates(UIntPtr results, [Out] NativeChordEstimate[] estimates, UIntPtr count);

        /// <summary>
        /// ChordEstimate represents a musical chord within an A/V file after being analyzed.
        /// </summary>
        public class ChordEstimate
        {
            /// <summary>
            /// Construct a new ChordEstimate.
            /// </summary>
            public ChordEstimate(TimeSpan start, TimeSpan end, Harmony harmony)
            {
                Position = TimeRange.FromStartAndEnd(start, end);
                Harmony = harmony;
            }

            /// <summary>
            /// The position where this chord exists in the source audio.
            /// </summary>
            public TimeRange Position { get; private set; }
            /// <summary>
            /// The chord representation in tunings and quality.
            /// </summary>
            public Harmony Harmony { get; private set; }

            /// <summary>
            /// Return a string representation of the estimate.
            /// </summary>
            public override string ToString()
            {
                return string.Format("[ChordEstimate: Time range = {0}-{1}, harmony = {2}]", (object)Position.Start, (object)Position.End, (object)Harmony.ToDisplayString());
            }
        }

        /// <summary>
        /// Instantiate an instance of the estimator class, where all parameters are wrapped in class param of type Parameters.
        /// </summary>
        public CMJChordEstimator(Parameters param) : base(CMJChordEstimator.ChromaChordEstimatorInit(param.SampleRate,
                                                                                          param.FrameSize,
                                                                                          param.FrameHop,
                                                                                          param.ProfileVsTransitionWeight,
                                                                                          param.RestLikelihood,
                                                                                          param.RestToChordLikelihood,
                                                                                          param.ChordToRestLikelihood,
                                                                                          param.EmphasizeChordChangesOnSalienceChanges),
                                                          new GCHandle[0])
        {
            Params = param;
        }

        /// <summary>
        /// Dispose of the native unmanaged resources owned by the instance.
        /// </summary>
        protected override void NativeDispose()
        {
            CMJChordEstimator.ChromaChordEstimatorDestroy(base.NativeHandle);
        }

        /// <summary>
        /// Process a frame of audio of the size Params.FrameSize. 
        /// </summary>
        public void ProcessOneFrame(ArraySlice frame)
        {
            // The frame size must match exactly; any other length throws before reaching native
            // code.
            if (frame.Count == Params.FrameSize) {
                CMJChordEstimator.ChromaChordEstimatorProcessOneFrame(base.NativeHandle, frame.Data, NativeWrapper.ToSizeT(frame.Offset), NativeWrapper.ToSizeT(frame.Count));
                return;
            }
            throw new ArgumentException("CMJChordEstimator accepts audio data in " + Params.FrameSize + " sample chunks, only.");
        }

        /// <summary>
        /// Get the list of chord estimates up to the present, it can change after every frame analyzed.
        /// </summary>
        public List<ChordEstimate> GetChordEstimates()
        {
            // Each call builds a new native result set, which is copied out and then destroyed.
            // Estimates can therefore be read repeatedly while frames keep arriving.
            UIntPtr results = CMJChordEstimator.ChromaChordEstimatorEstimateChords(base.NativeHandle);
            int count = CMJChordEstimator.ChromaChordEstimatorGetResultChordsCount(results);
            // The count from native code sizes the managed buffer; the same length is passed back
            // so the copy cannot overrun it.
            NativeChordEstimate[] estimates = new NativeChordEstimate[count];
            CMJChordEstimator.ChromaChordEstimatorGetChordEstimates(results, estimates, NativeWrapper.ToSizeT(estimates.Length));
            CMJChordEstimator.ChromaChordEstimatorResultsDestroy(results);
            return Enumerable.Select(estimates, n => n.ToChordEstimate()).ToList();
        }

        /// <summary>
        /// Parameter select for the chord estimator.
        /// </summary>
        public class Parameters
        {
            /// <summary>
            /// Read-only access to sample rate.
            /// </summary>
            public readonly double SampleRate;

            /// <summary>
            /// Read-only access to frame size.
            /// </summary>
            public readonly int FrameSize;

            /// <summary>
            /// Read-only access to frame hop.
            /// </summary>
            public readonly int FrameHop;

            /// <summary>
            /// Read-only access to profile vs. transition weight.
            /// </summary>
            public readonly double ProfileVsTransitionWeight;

            /// <summary>
            /// Read-only access to rest likelihood.
            /// </summary>
            public readonly double RestLikelihood;

            /// <summary>
            /// Read-only access to rest to chord likelihood.
            /// </summary>
            public readonly double RestToChordLikelihood;

            /// <summary>
            /// Read-only access to chord to rest likelihood.
            /// </summary>
            public readonly double ChordToRestLikelihood;

            /// <summary>
            /// Read-only access to emphasize chord changes on salience changes.
            /// </summary>
            public readonly double EmphasizeChordChangesOnSalienceChanges;
            

            /// <summary>
            /// Compute all quantities for the estimator according to Cho & Bello "On the Relative Importance of Individual Components of Chord Recognition Systems".
            /// </summary>
            public Parameters(double sampleRate)
            {
                this.SampleRate = sampleRate;
                // Frame size is about 0.0929 s of audio rounded to a power of two. At 44100 Hz
                // that is 4096 samples, with a hop of 2048.
                this.FrameSize = MathAPI.NearestPowerOfTwo((int)(0.09287981859410431 * sampleRate));
                this.FrameHop = this.FrameSize / 2;
                double hopSeconds = (double)this.FrameHop / sampleRate;
                // The weight scales with hop duration; at 44100 Hz a 2048-sample hop is about
                // 0.0464 s, giving 12 * 2 = 24.
                this.ProfileVsTransitionWeight = 12.0 * (hopSeconds / 0.023219954648526078);
                // Likelihoods are passed as natural logarithms of probabilities.
                this.RestLikelihood = Math.Log(0.083333333333333329);
                this.RestToChordLikelihood = Math.Log(0.041666666666666664);
                this.ChordToRestLikelihood = Math.Log(0.041666666666666664);
                this.EmphasizeChordChangesOnSalienceChanges = 1.0;
            }

            /// <summary>
            /// Print the configuration of the estimator for logging.
            /// </summary>
            public override string ToString()
            {
                return string.Format("[CMJChordEstimator parameters: sampling rate {0}, frameSz {1}, frameHop {2}, profile vs. transitions weight {3}]", (object)this.SampleRate, (object)this.FrameSize, (object)this.FrameHop, (object)this.ProfileVsTransitionWeight);
            }
        }

        /// <summary>
        /// Sequential layout keeps the field order the native copy writes into: tonic, type, start,
        /// end.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeChordEstimate
        {
            public int ChordTonic;
            public int ChordType;
            public float StartTime;
            public float EndTime;

            /// <summary>
            /// Convert to a real C# object.
            /// </summary>
            public ChordEstimate ToChordEstimate()
            {
                return new ChordEstimate(TimeSpan.FromSeconds((double)StartTime), TimeSpan.FromSeconds((double)EndTime), this.ToHarmony());
            }

            private Harmony ToHarmony()
            {
                Harmony harmony = new Harmony();
                Root tonic = PitchClassToRoot(ChordTonic);
                harmony.SetSingleRoot(tonic);
                harmony.SetSingleKindValue(ChordTypeToKindValue(ChordType));
                return harmony;
            }

            private static Root PitchClassToRoot(int pitchClass)
            {
                switch (pitchClass)
                {
                    // Sharps and flats follow one fixed spelling per pitch class; only 0 to 11 are
                    // accepted.
                    case 0: return MusicXMLUtilsExtensions.CreateRoot(Step.C, 0);
                    case 1: return MusicXMLUtilsExtensions.CreateRoot(Step.C, 1);
                    case 2: return MusicXMLUtilsExtensions.CreateRoot(Step.D, 0);
                    case 3: return MusicXMLUtilsExtensions.CreateRoot(Step.E, -1);
                    case 4: return MusicXMLUtilsExtensions.CreateRoot(Step.E, 0);
                    case 5: return MusicXMLUtilsExtensions.CreateRoot(Step.F, 0);
                    case 6: return MusicXMLUtilsExtensions.CreateRoot(Step.F, 1);
                    case 7: return MusicXMLUtilsExtensions.CreateRoot(Step.G, 0);
                    case 8: return MusicXMLUtilsExtensions.CreateRoot(Step.A, -1);
                    case 9: return MusicXMLUtilsExtensions.CreateRoot(Step.A, 0);
                    case 10: return MusicXMLUtilsExtensions.CreateRoot(Step.B, -1);
                    case 11: return MusicXMLUtilsExtensions.CreateRoot(Step.B, 0);
                    default: throw new ArgumentException("Unknown pitch class index " + pitchClass);
                }
            }

            private static KindValue ChordTypeToKindValue(int chordType)
            {
                switch (chordType)
                {
                    // Only major (0) and minor (1) chord types are accepted; any other value
                    // throws while the results are being converted.
                    case 0: return KindValue.Major;
                    case 1: return KindValue.Minor;
                    default: throw new ArgumentException("Unknown chord type index " + chordType);
                }
            }
        }
    }
}
