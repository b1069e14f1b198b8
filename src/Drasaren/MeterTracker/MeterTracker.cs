/*
 * Estimates tatum, beat and measure pulse times from audio or from precomputed onset band
 * envelopes. Onset bands are summed into channels, cut into windows of windowHop frames, and run
 * through per-channel resonator banks. The mean resonance of each window yields five candidate
 * periods per level, and a dynamic program over windows picks one path per level; in offline mode
 * a second pass runs on time-reversed data and adds five more states per window. A single
 * resonator tuned to the chosen beat and measure periods then gives phase candidates, decoded the
 * same way and expanded into the iBeats, iMeasures and iTatums time lists.
 * ExtractStabilizedHalfBeatTimes calls Process one or two times, reusing the forward features
 * cached by the first call, and then subdivides the beats.
 */
using Drasaren.DSPUtilities;
using Drasaren.FFT;
using System;
using UnityEngine;
namespace Drasaren.MeterTracker
{
    /// <summary>
    /// Holds every buffer used by the pipeline, sized once in the constructor or per call in
    /// AllocateTrackingBuffers, so an instance runs one analysis at a time and its public result
    /// arrays are replaced by each Process call.
    /// </summary>
    public class MeterTracker
    {
        //Parameters
        public MeterParameters meterParams;

        int sampleRate;
        /// <summary>
        /// Window length in seconds, fixed at 1 by the constructor; windowHop is the frame rate
        /// divided by this.
        /// </summary>
        float localWindowSec;
        /// <summary>
        /// Smallest power of two not below maxDelay, so the resonance curve indexed by delay fits
        /// in one FFT frame.
        /// </summary>
        int fftSize;

        /// <summary>
        /// Falling half of a raised-cosine window of length 2*maxDelay+1: the value is close to 1
        /// at n = 0 and approaches 0 at n = maxDelay - 1, so short delays keep full weight.
        /// </summary>
        float[] fftWindow;
        float[] fftBuffer;
        /// <summary>
        /// Resonator delays converted from frames to seconds by dividing by the frame rate TFfsb.
        /// </summary>
        float[] delaysSec;
        /// <summary>
        /// Period in seconds of each FFT bin of the resonance spectrum, used for tatum candidates.
        /// </summary>
        float[] fftPeriodsSec;
        /// <summary>
        /// Output of beatGivenTatum, sized to hold the longer of the spectrum and the delay bank.
        /// </summary>
        float[] beatGivenTatumBuffer;
        float[] tatumPeriodPrior;
        float[] beatPeriodPrior;
        float[] measurePeriodPrior;
        float[] tatumScores;
        float[] beatScores;
        float[] measureScores;

        float[] tatumCandidatePeriods;
        float[] tatumCandidateScores;
        float[] beatCandidatePeriods;
        float[] beatCandidateScores;
        float[] measureCandidatePeriods;
        float[] measureCandidateScores;

        /// <summary>
        /// Indexed [measure candidate, beat candidate]; the log likelihood that a measure period
        /// fits as a multiple of a beat period.
        /// </summary>
        float[,] measureGivenBeatLogLikes;
        /// <summary>
        /// Indexed [beat candidate, tatum candidate], filled like measureGivenBeatLogLikes.
        /// </summary>
        float[,] beatGivenTatumLogLikes;
        /// <summary>
        /// Reused output of peakPickHeight for the five period candidates of each level.
        /// </summary>
        int[] peakIndices;
        /// <summary>
        /// Fifteen phase peak positions in frames within one period of the pulse profile.
        /// </summary>
        int[] phasePeakIndices;
        float[] previousPhases;
        float[] currentPhases;
        /// <summary>
        /// Transition matrix between the fifteen phase candidates of consecutive windows,
        /// overwritten per window and level.
        /// </summary>
        float[,] phaseTransitions;
        /// <summary>
        /// Square of 2 * candidateCount so forward and backward states fit; only the first
        /// stateCount rows and columns are used.
        /// </summary>
        float[,] periodTransitions;
        float[] previousPeriods;
        float[] currentPeriods;

        Onsets onsetDetector;
        /// <summary>
        /// Onsets computed by Process(float[]) and kept for later calls that read features from the
        /// cache.
        /// </summary>
        Onsets.Result cachedOnsets;

        /// <summary>
        /// Per delay and channel, the resonator output carried from one window into the next after
        /// scaling by memoryDecay.
        /// </summary>
        float[,] resonanceMemory;
        /// <summary>
        /// Per channel, the input energy carried across windows in the same way.
        /// </summary>
        float[] inputEnergyMemory;

        /// <summary>
        /// Delay in frames chosen for each window and level (beat, measure), used to wrap phase
        /// distances in the next window.
        /// </summary>
        float[,] windowDelays;
        /// <summary>
        /// Local log score of each of the fifteen phase candidates for the current window,
        /// overwritten per window.
        /// </summary>
        float[,] phaseLogScores;
        /// <summary>
        /// Indexed [window, phase candidate, level] with level 0 for beat and 1 for measure.
        /// </summary>
        float[,,] phaseCumulativeScores;
        int[,,] phaseBacktrack;
        /// <summary>
        /// Phase candidate times in seconds, indexed like phaseCumulativeScores.
        /// </summary>
        float[,,] phaseCandidates;
        /// <summary>
        /// Indexed [window, state, level]; states 0..4 come from the forward pass and 5..9 from the
        /// backward pass; level 0 is beat, 1 measure, 2 tatum.
        /// </summary>
        float[,,] periodCandidates;
        float[,,] periodLogScores;
        float[,,] periodCumulativeScores;
        int[,,] periodBacktrack;
        /// <summary>
        /// Decoded state per window, shared by the period and phase backtracking.
        /// </summary>
        int[] bestPath;

        /// <summary>
        /// Pulse times in seconds produced by meterPerPha2Pulse at the end of ProcessOnsets.
        /// </summary>
        public float[] iTatums;
        public float[] iBeats;
        public float[] iMeasures;

        int channelCount;
        /// <summary>
        /// Number of resonator delays in the bank.
        /// </summary>
        int delayCount;
        /// <summary>
        /// Largest resonator delay in frames; sizes most per-period buffers.
        /// </summary>
        int maxDelay;
        /// <summary>
        /// Frames per analysis window.
        /// </summary>
        int windowHop;

        #region Arrays for resonator processing
        /// <summary>
        /// One resonator bank per channel, each covering all delays.
        /// </summary>
        Resonators[] bandResonators;
        int[] frameIndices;
        float[] bandSamples;
        float[,] bandResonance;
        float[] defaultResonanceOffsets;
        float[] resonatorOutput;
        /// <summary>
        /// Per-delay energies from the resonator bank; the normalized resonance is derived from
        /// these.
        /// </summary>
        float[] resonatorEnergies;
        float[] defaultMeanResonance;
        float[] resonanceSpectrum;

        // Memorized features of the backward run
        float[][] backwardMeanResonance;
        /// <summary>
        /// Indexed by forward window number even though the backward pass walks the data in
        /// reverse.
        /// </summary>
        float[][] backwardResonanceOffsets;
        // Memorized features of the forward run
        float[][] forwardMeanResonance;
        /// <summary>
        /// Forward features of the last caching run, reused when cacheMode reads them back.
        /// </summary>
        float[][] forwardResonanceOffsets;
        /// <summary>
        /// Whether the cached forward features were computed with offline warm-up scaling;
        /// ProcessOnsets rescales them when they were not.
        /// </summary>
        bool cachedForOfflineMode;

        // Single resonator used for phase matching
        float[] phaseResonatorOutput;
        /// <summary>
        /// Single-entry arrays reconfigured for each window so phaseResonator runs at the chosen
        /// period.
        /// </summary>
        float[] phaseResonatorAlphas;
        int[] phaseResonatorDelays;
        Resonators phaseResonator;
        /// <summary>
        /// One state vector per channel, copied out of phaseResonator after each channel's run.
        /// </summary>
        float[][] bandResonatorStates; // multi-channel
        /// <summary>
        /// Combined resonator state over one period; its peaks become the phase candidates.
        /// </summary>
        float[] pulseProfile;

        // For the pattern based phase solver
        int[] patternOffsets;
        /// <summary>
        /// Circular index maps that shift a one-period profile by a quarter, a half and three
        /// quarters of the period.
        /// </summary>
        int[] quarterShift;
        int[] halfShift;
        int[] threeQuarterShift;
        /// <summary>
        /// Channel-weighted state, later overwritten with the shifted mixtures of the duple and
        /// triple patterns.
        /// </summary>
        float[] weightedProfile;
        float[] scratchBuffer;
        float[] singleBandTerm;
        float[] duplePattern;
        float[] triplePattern;
        #endregion

        //Our results
        public float[,] finalPeriodEstimates;
        /// <summary>
        /// Phase times in seconds, indexed [window, level]; level 2 is copied from the beat level.
        /// </summary>
        public float[,] finalPhaseEstimates;
        /// <summary>
        /// True where the decoded period state came from the backward pass, that is its index is at
        /// least candidateCount.
        /// </summary>
        bool[,] isBackwardEstimate;

        float[] periodTrack;
        float[] phaseTrack;
        /// <summary>
        /// Fixed-size scratch of 10000 entries used by meterPerPha2Pulse to collect pulse times
        /// before the exact-length copy.
        /// </summary>
        float[] pulseBuffer;

        FFTHandle fft;

        /// <summary>
        /// Triples (beat time, subdivision count, sub-period ratio) written by
        /// ExtractStabilizedHalfBeatTimes and terminated by -1; allocated once with 10000 entries.
        /// </summary>
        public float[] halfBeatReliabilityInfo;
        /// <summary>
        /// Counts ComputeWindowFeatures calls since the resonators were reset, which is one per
        /// window.
        /// </summary>
        int framesSinceReset;

        /// <summary>
        /// Weight applied to backward features, and the factor that slows the forward warm-up ramp
        /// in WarmUpScale.
        /// </summary>
        float backwardDiscount = 0.8f;

        float sqrtTwoPi = Mathf.Sqrt(2f * Mathf.PI);

        /// <summary>
        /// Nine weights read by solvePattPhase: 0 and 1 mix the shifted duple profile, 2 and 3 its
        /// first-channel term, 4 to 7 the same for the triple pattern, and 8 scales the whole duple
        /// pattern.
        /// </summary>
        float[] patternWeights = new float[] { 1.0f, 1.0f, 1.1665f, 0.4738f, 3.0314f, 0.8123f, 2.1496f, 0.19f, 2.1f };
        /// <summary>
        /// Phase transition standard deviation as a fraction of the period; a larger value lets the
        /// phase path jump more freely between windows.
        /// </summary>
        float phaseTransitionSigma = 0.1f;
        int[] subdivisionCounts = new int[] { 1, 2, 3, 4 };
        /// <summary>
        /// Target log2 ratios of a beat interval to the surrounding mean interval for 1 to 4
        /// subdivisions. Example: an interval 1.5 times the local mean gives log2 1.5, about 0.585,
        /// so 3 parts; equal to the mean gives 0, so 2 parts.
        /// </summary>
        float[] subdivisionLog2Ratios = new float[] { -1.0f, 0.0f, 0.5849625f, 1.0f };

        //Cutoff for running a backwards pass
        int maxBackwardWindows = -1;

        /// <summary>
        /// Beat period prior given as centroids in seconds with relative weights; both arrays must
        /// have equal length.
        /// </summary>
        public class PriorData
        {
            public float[] beatPeriodCentroids;
            public float[] beatPeriodWeights;
            public PriorData()
            {
            }
        }

        /// <summary>
        /// Snaps the sample rate to a supported one, builds the period priors and preallocates
        /// every buffer and resonator. ProcessOnsets relies on candidateCount being 5 here.
        /// </summary>
        public MeterTracker(int requestedSampleRate)
        {
            // Unsupported rates are replaced by the nearest of the four known rates rather than
            // rejected.
            if (requestedSampleRate != 48000 && requestedSampleRate != 44100 && requestedSampleRate != 24000 && requestedSampleRate != 22050)
            {
                Debug.Log("Unsupported sample rate " + requestedSampleRate);

                //Guess the closest one..
                int[] knownSampleRates = new int[] { 48000, 44100, 24000, 22050 };
                int closestIdx = 0;
                // Starts larger than any real difference so the first rate is always taken.
                // Example: 32000 gives differences 16000, 12100, 8000, 9950, so 24000 is chosen.
                int smallestDiff = 480000;
                for (int n = 0; n < knownSampleRates.Length; n++)
                {
                    int myDiff = Mathf.RoundToInt(Mathf.Abs(requestedSampleRate - knownSampleRates[n]));
                    if (smallestDiff > myDiff)
                    {
                        smallestDiff = myDiff;
                        closestIdx = n;
                    }
                }
                requestedSampleRate = knownSampleRates[closestIdx];
            }

            sampleRate = requestedSampleRate;
            meterParams = new MeterParameters(sampleRate);
            // The delay bank and its frame rate TFfsb come from MeterParameters built for the
            // snapped rate.
            delayCount = meterParams.RSrcount;
            maxDelay = meterParams.maxResoDelay;

            fftWindow = new float[maxDelay];
            for (int n = 0; n < maxDelay; n++)
                fftWindow[n] = 0.5f - 0.5f * Mathf.Cos(2 * Mathf.PI * (n + maxDelay + 1) / (2 * maxDelay + 1));

            // Next power of two above maxDelay. Example: maxDelay 300 gives log2 of about 8.23,
            // ceiling 9, so fftSize 512.
            fftSize = Mathf.RoundToInt(Mathf.Pow(2f, Mathf.Ceil(Mathf.Log(maxDelay) / Mathf.Log(2f))));
            fftBuffer = new float[fftSize];

            delaysSec = new float[delayCount];
            fftPeriodsSec = new float[fftSize / 2];
            for (int n = 0; n < delayCount; n++) delaysSec[n] = meterParams.RSrdelays[n] / meterParams.TFfsb;
            // Bin n has frequency TFfsb*n/fftSize, so its period is fftSize/(TFfsb*n) seconds.
            for (int n = 1; n < fftSize / 2; n++)
                fftPeriodsSec[n] = 1.0f / (meterParams.TFfsb * n / fftSize);
            // Bin 0 has no finite period, so it borrows the period of bin 1.
            fftPeriodsSec[0] = fftPeriodsSec[1];

            tatumScores = new float[fftSize / 2];
            beatScores = new float[delayCount];
            measureScores = new float[delayCount];
            tatumPeriodPrior = new float[fftSize / 2];
            beatPeriodPrior = new float[delayCount];
            measurePeriodPrior = new float[delayCount];
            // Default beat prior centered on 0.55 s; ExtractStabilizedHalfBeatTimes returns to
            // this after re-centering it.
            SetBeatPeriodPrior(0.55f, 0.28f);

            // Measure prior centered on 2.1 s; raising to the power 0.29 flattens it so it only
            // mildly favors periods near the center.
            LogNormal(delaysSec, 2.1f, 0.26f, measurePeriodPrior);
            for (int n = 0; n < delaysSec.Length; n++)
                measurePeriodPrior[n] = Mathf.Pow(measurePeriodPrior[n], 0.29f);

            // Tatum prior over FFT periods centered on 0.18 s, flattened more strongly with
            // exponent 0.16.
            LogNormal(fftPeriodsSec, 0.18f, 0.39f, tatumPeriodPrior);
            for (int n = 0; n < fftPeriodsSec.Length; n++)
                tatumPeriodPrior[n] = Mathf.Pow(tatumPeriodPrior[n], 0.16f);

            beatGivenTatumBuffer = new float[fftSize / 2 > delayCount ? fftSize / 2 : delayCount];
            // Five candidates per level per pass; ProcessOnsets uses the same literal.
            int candidateCount = 5;

            tatumCandidatePeriods = new float[candidateCount];
            tatumCandidateScores = new float[candidateCount];
            beatCandidatePeriods = new float[candidateCount];
            beatCandidateScores = new float[candidateCount];
            measureCandidatePeriods = new float[candidateCount];
            measureCandidateScores = new float[candidateCount];
            measureGivenBeatLogLikes = new float[candidateCount, candidateCount];
            beatGivenTatumLogLikes = new float[candidateCount, candidateCount];

            peakIndices = new int[candidateCount];
            // Fifteen phase hypotheses per window and level, matching the literal 15 used in
            // ProcessOnsets.
            phasePeakIndices = new int[15];
            previousPhases = new float[15];
            currentPhases = new float[15];
            phaseTransitions = new float[15, 15];

            // Room for both forward and backward candidates.
            periodTransitions = new float[2 * candidateCount, 2 * candidateCount];
            previousPeriods = new float[2 * candidateCount];
            currentPeriods = new float[2 * candidateCount];
            pulseBuffer = new float[10000]; //Temporary, unknown output length

            fft = FFTHandle.GetInstance(fftSize);

            onsetDetector = new Onsets(sampleRate, meterParams.TFbandCount, meterParams.TFframeSz, 2);
            localWindowSec = 1f;

            // Number of channels after summing MLcombineAdjBands adjacent bands each.
            channelCount = Mathf.CeilToInt(
                meterParams.TFbandCount / (float) meterParams.MLcombineAdjBands
            );
            // Only logs when the bands do not split evenly; processing continues with the
            // rounded-up channel count.
            if (meterParams.TFbandCount != channelCount * meterParams.MLcombineAdjBands)
            {
                Debug.LogError("meterParams.TFbandCount != channelCount * meterParams.MLcombineAdjBands");
            }
            // Frames per window; for example 100 frames per second with 1 s windows gives 100.
            windowHop = Mathf.RoundToInt(meterParams.TFfsb / localWindowSec);
            bandResonators = new Resonators[channelCount];
            for (int n = 0; n < channelCount; n++)
                bandResonators[n] = new Resonators(meterParams.RSrdelays, meterParams.RSralphas, meterParams.EIrframeSz);

            frameIndices = new int[windowHop];
            bandSamples = new float[windowHop];
            bandResonance = new float[delayCount, channelCount];
            defaultResonanceOffsets = new float[delayCount];
            resonatorOutput = new float[delayCount];
            resonatorEnergies = new float[delayCount];
            defaultMeanResonance = new float[delayCount];
            resonanceSpectrum = new float[fftSize / 2];
            phaseResonatorOutput = new float[1];
            phaseResonatorAlphas = new float[] { 0.9f };
            phaseResonatorDelays = new int[] { maxDelay };
            // Single resonator later retuned to each window's chosen beat or measure delay.
            phaseResonator = new Resonators(phaseResonatorDelays, phaseResonatorAlphas, meterParams.EIrframeSz);
            bandResonatorStates = new float[channelCount][];
            for (int n = 0; n < channelCount; n++)
                bandResonatorStates[n] = new float[maxDelay];
            pulseProfile = new float[maxDelay];
            patternOffsets = new int[4];
            quarterShift = new int[maxDelay];
            halfShift = new int[maxDelay];
            threeQuarterShift = new int[maxDelay];
            weightedProfile = new float[maxDelay];
            scratchBuffer = new float[maxDelay];
            singleBandTerm = new float[maxDelay];
            duplePattern = new float[maxDelay];
            triplePattern = new float[maxDelay];
            resonanceMemory = new float[delayCount, channelCount];
            inputEnergyMemory = new float[channelCount];

            // Starts with no results; the feature caches are left null until a caching run.
            Reset();
        }

        /// <summary>
        /// Sets the `memory' of the system.
        /// </summary>
        /// <param name="sigma">Bigger, faster retransition (0.1 default).</param>
        public void setSigmaPhaTrans(float sigma)
        {
            // Read by phaLogTransLikes through ProcessOnsets; ExtractStabilizedHalfBeatTimes saves
            // the value and restores it before returning.
            phaseTransitionSigma = sigma;
        }

        void SetBeatPeriodPrior(float centerPeriod, float sigmaRatio)
        {
            // Log-normal over the delay bank periods, then compressed with exponent 0.31 as in
            // InitPeriodPriorDistribution.
            LogNormal(delaysSec, centerPeriod, sigmaRatio, beatPeriodPrior);
            for (int n = 0; n < delaysSec.Length; n++)
                beatPeriodPrior[n] = Mathf.Pow(beatPeriodPrior[n], 0.31f);
        }

        //Builds the beat period prior as a weighted mixture around the given centroids.
        void InitPeriodPriorDistribution(float[] centroids, float[] weights, float sigmaRatio)
        {
            // On invalid input the previous beat prior is kept unchanged.
            if (centroids == null || weights == null || centroids.Length != weights.Length)
            {
                Debug.LogError("UpdateBeatPeriodPriorDistribution: invalid input");
                return;
            }

            // Weights are divided by their sum, so each centroid contributes its share; weights 3
            // and 1 give 0.75 and 0.25.
            float sumW = 0;
            for (int n = 0; n < weights.Length; n++)
                sumW += weights[n];

            for (int n = 0; n < delaysSec.Length; n++)
                beatPeriodPrior[n] = 0;

            for (int m = 0; m < centroids.Length; m++)
            {
                // scratchBuffer is borrowed as temporary space here; solvePattPhase also
                // overwrites it.
                LogNormal(delaysSec, centroids[m], sigmaRatio, scratchBuffer);
                float f = weights[m] / sumW;
                for (int n = 0; n < delaysSec.Length; n++)
                    beatPeriodPrior[n] += f * scratchBuffer[n];
            }
            // The mixture is compressed after summing, with the same exponent as
            // SetBeatPeriodPrior.
            for (int n = 0; n < delaysSec.Length; n++)
                beatPeriodPrior[n] = Mathf.Pow(beatPeriodPrior[n], 0.31f);
        }

        /// <summary>
        /// A prior counts as confident when it has one centroid or its largest weight exceeds 95%
        /// of the total; weights 0.96 and 0.04 qualify, 0.9 and 0.1 do not.
        /// </summary>
        static bool IsPriorConfident(float[] weights)
        {
            float maxV = 0;
            float sumV = 0;
            for (int n = 0; n < weights.Length; n++)
            {
                sumV += weights[n];
                if (maxV < weights[n]) maxV = weights[n];
            }
            return weights.Length == 1 || (maxV / (sumV + MathConstants.sqrtEpsilon) > 0.95f);
        }

        /// <summary>
        /// Drops only the result arrays; cached onsets and cached forward and backward features
        /// survive for later calls.
        /// </summary>
        public void Reset()
        {
            finalPeriodEstimates = null;
            finalPhaseEstimates = null;
            isBackwardEstimate = null;
        }

        /// <summary>
        /// Runs the tracker and returns half-beat times. With a confident or absent prior it first
        /// runs online to get the median beat period, re-centers the beat prior on it and reruns
        /// offline on the cached forward features; otherwise it runs offline once. Each beat
        /// interval is then split into usually two parts, or one to four where the local tempo
        /// suggests it. The beat prior and phase sigma are reset before returning.
        /// </summary>
        public float[] ExtractStabilizedHalfBeatTimes(float[] audio, Onsets.Result onsets, MeterTracker.PriorData prior, float theoreticPeriodError, float muliplierTempoTheoreticActual, float phaseErrorMuliplier, bool collectReliabilityInfo = false)
        {
            // Saved so the caller's phase memory is restored at the end, as the second pass
            // changes it.
            float previousSigma = phaseTransitionSigma;   // Memory (pulse continuity)
            bool confidentPrior = true;
            if (prior != null)
            {
                // Confidence is judged before the prior is replaced; the width 0.28 is divided by
                // theoreticPeriodError, so an error of 2 narrows it to 0.14.
                confidentPrior = IsPriorConfident(prior.beatPeriodWeights);
                InitPeriodPriorDistribution(prior.beatPeriodCentroids, prior.beatPeriodWeights, 0.28f / theoreticPeriodError);
            }

            if (confidentPrior)
            {
                // First pass is online and caches forward features so the second pass can skip
                // recomputing them.
                bool offlineMode = false; //We want the fast version.

                bool processed;
                if (onsets == null)
                    processed = Process(audio, offlineMode, FeatureCacheMode.calculateAndCacheFeatures);
                else
                    processed = Process(onsets, offlineMode, FeatureCacheMode.calculateAndCacheFeatures);
                // On failure the default prior is restored; the phase sigma has not been changed
                // yet on this path.
                if (!processed)
                {
                    SetBeatPeriodPrior(0.55f, 0.28f);
                    return new float[0];
                }

                // One row per analysis window.
                int windowCount = finalPeriodEstimates.GetLength(0);

                float[] sortedPeriods = new float[windowCount];
                for (int n = 0; n < windowCount; n++)
                {
                    sortedPeriods[n] = finalPeriodEstimates[n, 0];
                }
                Array.Sort<float>(sortedPeriods);
                // Median beat period; with an even count this takes the upper middle, so [0.5,
                // 0.52, 0.6, 0.61] gives 0.6.
                float medianOfTrackTempoFeatures = sortedPeriods[windowCount / 2];
                // Narrows the prior around the observed tempo by dividing the width by
                // muliplierTempoTheoreticActual.
                SetBeatPeriodPrior(medianOfTrackTempoFeatures, 0.28f / muliplierTempoTheoreticActual);
                setSigmaPhaTrans(.1f / phaseErrorMuliplier);

                // The backward run is limited to 20 windows and the forward features come from the
                // first pass's cache; its success flag is not checked.
                offlineMode = true; //We want to run the slower, but more reliable pass
                SetMaxLengthOfBackwardRunInSeconds(20);
                if (onsets == null)
                    Process(audio, offlineMode, FeatureCacheMode.readForwardFeaturesFromCache);
                else
                    Process(onsets, offlineMode, FeatureCacheMode.readForwardFeaturesFromCache);
            }
            else
            {
                // Without a confident prior there is no tempo to center on, so a single offline
                // pass computes and caches features.
                bool offlineMode = true;
                SetMaxLengthOfBackwardRunInSeconds(20);
                bool processed;
                if (onsets == null)
                    processed = Process(audio, offlineMode, FeatureCacheMode.calculateAndCacheFeatures);
                else
                    processed = Process(onsets, offlineMode, FeatureCacheMode.calculateAndCacheFeatures);
                if (!processed)
                {
                    // Clears the backward limit on failure as the success path does below.
                    RemoveMaxLengthOfBackwardRunLimit();
                    SetBeatPeriodPrior(0.55f, 0.28f);
                    return new float[0];
                }
            }
            RemoveMaxLengthOfBackwardRunLimit();

            // Allocated on first use with fixed capacity and reused on later calls.
            if (collectReliabilityInfo && halfBeatReliabilityInfo == null)
                halfBeatReliabilityInfo = new float[10000];
            int reliabilityIdx = 0;
            // Reserves three entries per beat interval; the array is trimmed to the written length
            // afterwards.
            float[] adjustedBeats = new float[3 * (iBeats.Length - 1)];
            // The first beat is copied as is; each interval then appends points ending on the next
            // beat, so beats are not duplicated.
            adjustedBeats[0] = iBeats[0];
            int outIdx = 1; // Beat out id
            for (int n = 0; n < iBeats.Length - 1; n++)
            {
                float beatPeriod = iBeats[n + 1] - iBeats[n]; // beat period

                // Local windows are used to infer how the beat needs to be subdivided.
                int nSubL = 2;
                // Needs beats n-4 to n+5 to exist; near the track edges the default of two
                // subdivisions is used.
                if (n >= 4 && n < iBeats.Length - 6)
                {
                    // Mean intervals over three intervals before and three after, skipping the
                    // intervals next to the current one.
                    float localSubPeriodsBefore = MeanInterval(iBeats, n - 4, n - 1);
                    float localSubPeriodsAfter = MeanInterval(iBeats, n + 2, n + 5);
                    float ratioBeforeAfterPeriods = localSubPeriodsBefore / (localSubPeriodsAfter + 0.0001f);
                    // Local tempo must agree within 15% on both sides, otherwise two subdivisions
                    // are kept.
                    if (ratioBeforeAfterPeriods > 0.85f && ratioBeforeAfterPeriods < 1.15f) //so the previous beats and the next ones have approx. the same period...
                    {
                        float globalPeriodAround = 0.5f * (localSubPeriodsBefore + localSubPeriodsAfter);
                        // log2 of the interval relative to the surrounding mean, computed as ln
                        // divided by ln 2.
                        float log2Ratio = Mathf.Log(beatPeriod / globalPeriodAround) / 0.6931472f;
                        float smallestDistance = 99999;
                        for (int c = 0; c < subdivisionCounts.Length; c++)
                        {
                            float distance = Mathf.Abs(log2Ratio - subdivisionLog2Ratios[c]);
                            if (smallestDistance > distance)
                            {
                                smallestDistance = distance;
                                nSubL = subdivisionCounts[c];
                            }
                        }
                        if (collectReliabilityInfo)
                        {
                            // Resulting sub-period relative to half the surrounding period; 0.5 s
                            // split into two around a 0.5 s mean gives 1 and is not recorded.
                            float subPeriodRatio = beatPeriod / nSubL / (globalPeriodAround / 2);
                            if (nSubL != 2 || subPeriodRatio > 1.25 || subPeriodRatio < 0.8)
                            {
                                halfBeatReliabilityInfo[reliabilityIdx] = iBeats[n];
                                halfBeatReliabilityInfo[reliabilityIdx + 1] = nSubL;
                                halfBeatReliabilityInfo[reliabilityIdx + 2] = subPeriodRatio;
                                reliabilityIdx += 3;
                            }
                        }
                    }
                }

                // Example: beat at 1.0 s, interval 0.6 s, 3 parts gives 1.2, 1.4 and 1.6 s.
                for (int idxSub = 1; idxSub <= nSubL; idxSub++)
                {
                    adjustedBeats[outIdx] = iBeats[n] + beatPeriod * idxSub / nSubL;
                    outIdx++;
                }
            }
            Array.Resize<float>(ref adjustedBeats, outIdx);

            if (collectReliabilityInfo)
                halfBeatReliabilityInfo[reliabilityIdx] = -1;

            // Restores the default prior and the caller's phase sigma so later calls start from
            // the same state.
            SetBeatPeriodPrior(0.55f, 0.28f);
            setSigmaPhaTrans(previousSigma);

            return adjustedBeats;
        }

        float MeanInterval(float[] times, int a, int b)
        {
            // Sums the b - a intervals between times[a] and times[b]; the result equals (times[b]
            // - times[a]) / (b - a), so times 1, 1.5, 2.1, 2.6 with a 0 and b 3 give 0.533.
            float sum = 0;
            for (int i = a + 1; i <= b; i++)
                sum += (times[i] - times[i - 1]);
            return sum / (b - a);
        }

        public void SetMaxLengthOfBackwardRunInSeconds(float lenBackwards)
        {
            // Negative lengths disable the limit.
            if (lenBackwards < 0)
                maxBackwardWindows = -1; //Disable the limit
            else
            {
                // Seconds divided by the window length; 20 s with 1 s windows gives 20 windows.
                maxBackwardWindows = Mathf.RoundToInt(lenBackwards / localWindowSec);
            }
        }

        public void RemoveMaxLengthOfBackwardRunLimit()
        {
            maxBackwardWindows = -1; //Reset, disabling the limit
        }

        public bool Process(float[] audio, bool suport4OfflineMode, FeatureCacheMode cacheMode = FeatureCacheMode.doNotUse)
        {
            // Results are cleared before anything else, so a failed call leaves them null.
            Reset();
            if (cacheMode != FeatureCacheMode.readForwardAndBackwardFeaturesFromCache)
            {
                // Onsets are recomputed unless features come from the cache; reading only forward
                // features still needs fresh onsets in offline mode, while online mode reuses
                // cachedOnsets.
                if (cacheMode != FeatureCacheMode.readForwardFeaturesFromCache || suport4OfflineMode)
                {
                    cachedOnsets = null;
                    // Null audio fails only when onsets have to be computed.
                    if (audio == null)
                        return false;
                    cachedOnsets = onsetDetector.Process(audio);
                }
            }

            return ProcessOnsets(cachedOnsets, suport4OfflineMode, cacheMode);
        }

        public bool Process(Onsets.Result onsets, bool suport4OfflineMode, FeatureCacheMode cacheMode = FeatureCacheMode.doNotUse)
        {
            // Same as the audio overload but always takes the given onsets and never touches
            // cachedOnsets.
            Reset();
            return ProcessOnsets(onsets, suport4OfflineMode, cacheMode);
        }

        /// <summary>
        /// Runs the whole tracker on onset envelopes: channel mixing, per-window resonance features
        /// for forward and optionally backward passes, period candidates per level, Viterbi
        /// decoding of periods, per-window phase matching, Viterbi decoding of phases, and
        /// conversion to pulse lists. Returns false only when there is less than one window of
        /// data.
        /// </summary>
        bool ProcessOnsets(Onsets.Result onsets, bool suport4OfflineMode, FeatureCacheMode cacheMode = FeatureCacheMode.doNotUse)
        {
            int totDataSz = onsets.Frames;
            // Less than one window of frames means no features; the result arrays stay null.
            if (totDataSz < windowHop)
            {
                Debug.Log("Not enough data to process.");
                return false;
            }
            // Whole windows only. Example: 350 frames with a hop of 100 gives floor(250/100)+1 = 3
            // windows; the last 50 frames fall outside the forward windows.
            int localWinCount = Mathf.FloorToInt((totDataSz - windowHop) / (float)windowHop) + 1; //Including the first one

            // Indexed [frame, channel].
            float[,] channelData = new float[totDataSz, channelCount];
            GetChannelSamples(onsets, channelData, channelCount, meterParams.MLcombineAdjBands);
            // Removing each channel's mean keeps a constant envelope level out of the resonators.
            SubtractColumnMeans(channelData);
            int candidateCount = 5;

            // Recreated on every call because the window count depends on the input length.
            AllocateTrackingBuffers(localWinCount, 15, candidateCount);

            periodTrack = new float[localWinCount];
            phaseTrack = new float[localWinCount];

            float[] bandBuffer = new float[totDataSz];
            // Decay over one whole window, applied to the resonance and energy carried from the
            // previous window.
            float memoryDecay = Mathf.Pow(meterParams.EIrframeSz, windowHop);

            // Backward features are recomputed in offline mode unless both directions are read
            // from the cache.
            if (suport4OfflineMode && cacheMode != FeatureCacheMode.readForwardAndBackwardFeaturesFromCache)
            {
                #region Compute backward features
                // Reused when the window count matches, so entries from an earlier run can survive
                // where this run does not write.
                if (backwardMeanResonance == null || backwardMeanResonance.Length != localWinCount)
                {
                    backwardMeanResonance = new float[localWinCount][];
                    backwardResonanceOffsets = new float[localWinCount][];
                }
                int firstWindow = 0;

                // With a limit, w runs over only the last maxBackwardWindows values; because
                // backward window w reads reversed frames and is stored at windowCount-1-w, this
                // covers the first windows of the track. Example: 50 windows, limit 20, w from 30
                // to 49, stored at 19 down to 0.
                if (maxBackwardWindows >= 0 && maxBackwardWindows < localWinCount)
                {
                    firstWindow = localWinCount - maxBackwardWindows;
                }

                for (int w = firstWindow; w < localWinCount; w++)
                {
                    // The bank is reset at the first processed window, so the reversed run starts
                    // fresh at its first reversed frame.
                    ComputeWindowFeatures(channelData, w, windowHop, localWinCount,
                            memoryDecay, w == firstWindow, true, suport4OfflineMode, defaultMeanResonance, defaultResonanceOffsets, backwardMeanResonance, backwardResonanceOffsets);
                }
                #endregion
            }

            // Caching keeps one feature array per window; without caching, the forward features
            // land in the shared default arrays and are consumed in the same window iteration.
            if (cacheMode == FeatureCacheMode.calculateAndCacheFeatures)
            {
                if (forwardMeanResonance == null || forwardMeanResonance.Length != localWinCount)
                {
                    forwardMeanResonance = new float[localWinCount][];
                    forwardResonanceOffsets = new float[localWinCount][];
                }
            }
            else if (cacheMode == FeatureCacheMode.doNotUse)
            {
                forwardMeanResonance = null;
                forwardResonanceOffsets = null;
            }

            // With the backward pass the state space doubles to 10, states 5..9 holding backward
            // candidates.
            int backwardPasses = suport4OfflineMode ? 1 : 0;
            int stateCount = (1 + backwardPasses) * candidateCount;
            for (int w = 0; w < localWinCount; w++)
            {
                bool rescaleCached = false;

                // Forward features are computed window by window in the same loop that scores
                // them, so resonator memory flows in time order.
                if (cacheMode != FeatureCacheMode.readForwardFeaturesFromCache && cacheMode != FeatureCacheMode.readForwardAndBackwardFeaturesFromCache)
                {
                    ComputeWindowFeatures(channelData, w, windowHop, localWinCount,
                            memoryDecay, w == 0, false, suport4OfflineMode, defaultMeanResonance, defaultResonanceOffsets, forwardMeanResonance, forwardResonanceOffsets);

                    // Records whether the cache holds warm-up-scaled values, checked by later
                    // reads.
                    if (cacheMode == FeatureCacheMode.calculateAndCacheFeatures)
                        cachedForOfflineMode = suport4OfflineMode ? true : false;
                }
                else
                {
                    // Forward features cached online lack the offline warm-up scaling, so they are
                    // scaled when read in offline mode; the scaling is applied in place to the
                    // cached arrays.
                    if (suport4OfflineMode && !cachedForOfflineMode) //the cached forward run was computed without warm-up scaling
                        rescaleCached = true;
                }

                for (int pass = 0; pass <= backwardPasses; pass++)
                {
                    float[] meanResonance;
                    float[] resonanceOffsets;
                    if (pass == 1)
                    {
                        meanResonance = backwardMeanResonance[w];
                        resonanceOffsets = backwardResonanceOffsets[w];
                    }
                    else if (forwardMeanResonance != null)
                    {
                        meanResonance = forwardMeanResonance[w];
                        resonanceOffsets = forwardResonanceOffsets[w];
                    }
                    else
                    {
                        // These default arrays hold the features just computed for window w by
                        // ComputeWindowFeatures.
                        meanResonance = defaultMeanResonance;
                        resonanceOffsets = defaultResonanceOffsets;
                    }

                    if (rescaleCached && pass == 0)
                    {
                        // pass is 0 here, so the forward ramp of WarmUpScale is used with w as the
                        // window count.
                        float scale = WarmUpScale(pass == 1, w);
                        if (scale != 1) //scale if necessary.
                            for (int n = 0; n < delayCount; n++)
                                meanResonance[n] *= scale;
                    }

                    // A missing feature array happens for backward windows outside the backward
                    // limit; those states get log(Single.Epsilon), about -103, and the shortest
                    // delay as period so they score very low.
                    if (meanResonance == null)
                    {
                        // Warns only when the missing array is not explained by the backward
                        // limit.
                        if (pass != 1 || maxBackwardWindows >= localWinCount)
                            Debug.LogWarning("renMeanNow should not be null!");

                        float logEps = Mathf.Log(Single.Epsilon);
                        float ctrDelay = delaysSec[0];
                        for (int m = 0; m < candidateCount; m++)
                        {
                            int idxcurr = pass * candidateCount + m;
                            for (int n = 0; n < 3; n++)
                            {
                                periodLogScores[w, idxcurr, n] = logEps;
                                periodCandidates[w, idxcurr, n] = ctrDelay;
                            }
                        }
                    }
                    else
                    {
                        // The spectrum of the resonance curve finds regular spacing between
                        // resonance peaks, which serves as the tatum evidence.
                        ComputeResonanceSpectrum(meanResonance);

                        for (int n = 0; n < tatumScores.Length; n++)
                        {
                            // Spectrum magnitude times the square root of the period and the tatum
                            // prior.
                            tatumScores[n] = resonanceSpectrum[n] * Mathf.Sqrt(fftPeriodsSec[n]) * tatumPeriodPrior[n];
                        }
                        peakPickHeight(tatumScores, candidateCount, peakIndices);
                        GatherPeaks(peakIndices, candidateCount, fftPeriodsSec, tatumScores, tatumCandidatePeriods, tatumCandidateScores);

                        for (int n = 0; n < beatScores.Length; n++)
                        {
                            // Dividing by 1 - resonanceOffsets rescales the offset-subtracted
                            // resonance; the same base score feeds beat and measure with different
                            // priors.
                            beatScores[n] = meanResonance[n] / (1 - resonanceOffsets[n]) * beatPeriodPrior[n];
                        }
                        peakPickHeight(beatScores, candidateCount, peakIndices);
                        GatherPeaks(peakIndices, candidateCount, delaysSec, beatScores, beatCandidatePeriods, beatCandidateScores);

                        for (int n = 0; n < measureScores.Length; n++)
                        {
                            measureScores[n] = meanResonance[n] / (1 - resonanceOffsets[n]) * measurePeriodPrior[n];
                        }
                        peakPickHeight(measureScores, candidateCount, peakIndices);
                        // GatherPeaks repeats the last found peak when fewer than five exist.
                        GatherPeaks(peakIndices, candidateCount, delaysSec, measureScores, measureCandidatePeriods, measureCandidateScores);

                        for (int b = 0; b < candidateCount; b++)
                        {
                            // Reuses beatGivenTatum with the beat period as base and measure
                            // periods as candidates, scoring how close each measure period is to a
                            // multiple of the beat.
                            beatGivenTatum(measureCandidatePeriods, beatCandidatePeriods[b], 0.3f, meterParams.PMBGTws, ref beatGivenTatumBuffer);
                            for (int m = 0; m < candidateCount; m++)
                                measureGivenBeatLogLikes[m, b] = Mathf.Log(beatGivenTatumBuffer[m] + Single.Epsilon);
                        }
                        // Likewise scores each beat candidate against multiples of each tatum
                        // candidate.
                        for (int t = 0; t < candidateCount; t++)
                        {
                            beatGivenTatum(beatCandidatePeriods, tatumCandidatePeriods[t], 0.3f, meterParams.PMBGTws, ref beatGivenTatumBuffer);
                            for (int b = 0; b < candidateCount; b++)
                                beatGivenTatumLogLikes[b, t] = Mathf.Log(beatGivenTatumBuffer[b] + Single.Epsilon);
                        }

                        // Scores all 125 combinations; the tatum score counts three times. Each
                        // level's state keeps the best combination it takes part in, so a beat
                        // candidate scores high when it fits well with some measure and tatum.
                        for (int b = 0; b < candidateCount; b++)
                        {
                            int beatState = pass * candidateCount + b;
                            for (int m = 0; m < candidateCount; m++)
                            {
                                int measureState = pass * candidateCount + m;
                                for (int t = 0; t < candidateCount; t++)
                                {
                                    int tatumState = pass * candidateCount + t;
                                    float colSet = 1.0f * Mathf.Log(beatCandidateScores[b] + Single.Epsilon) +
                                                   1.0f * Mathf.Log(measureCandidateScores[m] + Single.Epsilon) +
                                                   3.0f * Mathf.Log(tatumCandidateScores[t] + Single.Epsilon) +
                                                   1.0f * measureGivenBeatLogLikes[m, b] +
                                                   1.0f * beatGivenTatumLogLikes[b, t];

                                    // Zero marks an unset entry because the arrays are freshly
                                    // zeroed for each call.
                                    if (periodLogScores[w, beatState, 0] == 0 || colSet > periodLogScores[w, beatState, 0])
                                        periodLogScores[w, beatState, 0] = colSet;
                                    if (periodLogScores[w, measureState, 1] == 0 || colSet > periodLogScores[w, measureState, 1])
                                        periodLogScores[w, measureState, 1] = colSet;
                                    if (periodLogScores[w, tatumState, 2] == 0 || colSet > periodLogScores[w, tatumState, 2])
                                        periodLogScores[w, tatumState, 2] = colSet;
                                }
                            }
                        }
                        //Just save for book keeping
                        for (int i = 0; i < candidateCount; i++)
                        {
                            // Kept so the transitions and final readout can map states back to
                            // periods.
                            periodCandidates[w, pass * candidateCount + i, 0] = beatCandidatePeriods[i];
                            periodCandidates[w, pass * candidateCount + i, 1] = measureCandidatePeriods[i];
                            periodCandidates[w, pass * candidateCount + i, 2] = tatumCandidatePeriods[i];
                        }
                    }
                }

                //Simple DP solver for each level
                if (w == 0)
                {
                    // The first window has no predecessor, so cumulative scores start at the local
                    // scores.
                    for (int n = 0; n < 3; n++)
                        for (int k = 0; k < stateCount; k++)
                            periodCumulativeScores[w, k, n] = periodLogScores[w, k, n];
                }
                else
                {
                    // Each level is decoded independently, with forward and backward states of
                    // adjacent windows free to connect.
                    for (int n = 0; n < 3; n++)
                    {
                        for (int k = 0; k < stateCount; k++)
                            previousPeriods[k] = periodCandidates[w - 1, k, n];
                        for (int k = 0; k < stateCount; k++)
                            currentPeriods[k] = periodCandidates[w, k, n];
                        // Transition scores penalize the squared log10 ratio between consecutive
                        // periods with level-specific widths from PMsigmaTrans.
                        PeriodLogTransitions(previousPeriods, stateCount, currentPeriods, stateCount, meterParams.PMsigmaTrans[n], ref periodTransitions);

                        for (int m = 0; m < stateCount; m++)
                            for (int k = 0; k < stateCount; k++)
                                periodTransitions[m, k] += periodCumulativeScores[w - 1, m, n];

                        for (int k = 0; k < stateCount; k++)
                        {
                            // Starting one below the first entry forces the first comparison to
                            // win, so the cumulative score and backpointer are always set.
                            float maxV = periodTransitions[0, k] - 1;
                            for (int m = 0; m < stateCount; m++)
                                if (maxV < periodTransitions[m, k])
                                {
                                    maxV = periodTransitions[m, k];
                                    periodCumulativeScores[w, k, n] = maxV;
                                    periodBacktrack[w - 1, k, n] = m;
                                }
                            // Adds the local score after choosing the best predecessor.
                            periodCumulativeScores[w, k, n] += periodLogScores[w, k, n];
                        }
                    }
                }
            }

            for (int n = 0; n < 3; n++)
            {
                // Chooses the best final state and follows the backpointers back to window 0.
                Backtrack(periodCumulativeScores, periodBacktrack, stateCount, n, ref bestPath);
                for (int col = 0; col < localWinCount; col++)
                {
                    finalPeriodEstimates[col, n] = periodCandidates[col, bestPath[col], n];
                    finalPhaseEstimates[col, n] = 0;
                    // States at or above candidateCount come from the backward pass, which changes
                    // how phase matching reads the data.
                    if (bestPath[col] >= candidateCount)
                        isBackwardEstimate[col, n] = true;
                    else
                        isBackwardEstimate[col, n] = false;
                }
            }

            #region Phase Matching

            // Phases are matched for beat and measure only; the tatum phase is copied from the
            // beat afterwards.
            float phaseOutput = 0f;
            for (int a = 0; a < localWinCount; a++)
            {
                for (int b = 0; b < 2; b++)
                {
                    // Last frame of window a; a hop of 100 and a = 2 give 299.
                    int deltaio = (a + 1) * windowHop - 1; // effective data size
                    // Simplifies to totDataSz - a*hop - 1: the reversed run goes from the last
                    // frame back to frame a*hop, the first frame of window a. Example: 350 frames,
                    // hop 100, a = 1 gives 249, so 250 frames.
                    int deltain = totDataSz - localWinCount * windowHop
                        + (localWinCount - 1 - a + 1) * windowHop - 1; // offline data size

                    //Find closest estimate from the ones defined in our delay bank
                    float closestDistance = Mathf.Abs(finalPeriodEstimates[a, b] * meterParams.TFfsb - meterParams.RSrdelays[0]);
                    int closestDelay = 0;
                    for (int n = 0; n < meterParams.RSrdelays.Length; n++)
                    {
                        float distance = Mathf.Abs(finalPeriodEstimates[a, b] * meterParams.TFfsb - meterParams.RSrdelays[n]);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestDelay = n;
                        }
                    }

                    phaseResonatorDelays[0] = meterParams.RSrdelays[closestDelay];
                    phaseResonatorAlphas[0] = meterParams.RSralphas[closestDelay];
                    // The phase resonator is retuned to the chosen delay and its decay for this
                    // window and level.
                    phaseResonator.ChangeResonatorParametersAndReset(phaseResonatorDelays, phaseResonatorAlphas, meterParams.EIrframeSz);

                    for (int m = 0; m < channelCount; m++)
                    {
                        // Each channel starts from a clean resonator so its state reflects only
                        // its own data.
                        phaseResonator.Reset();

                        if (!isBackwardEstimate[a, b])
                        {
                            for (int i = 0; i <= deltaio; i++)
                                bandBuffer[i] = channelData[i, m];
                            phaseResonator.Process(
                                new ArraySlice(bandBuffer, 0, deltaio + 1),
                                out phaseOutput,
                                phaseResonatorOutput,
                                null);
                            // Copies the resonator's delay-line state into this channel's buffer;
                            // the backward run passes true for the same flag.
                            phaseResonator.GetState(0, bandResonatorStates[m], false);
                        }
                        else
                        {
                            // Process the data in reverse order
                            int lastFrame = totDataSz - 1;
                            for (int i = 0; i < deltain + 1; i++)
                                bandBuffer[i] = channelData[lastFrame - i, m];
                            float backwardOutput = 0f;
                            phaseResonator.Process(
                                new ArraySlice(bandBuffer, 0, deltain + 1),
                                out backwardOutput,
                                phaseResonatorOutput,
                                null);
                            phaseResonator.GetState(0, bandResonatorStates[m], true);
                            // Moves the reference frame to a*hop + delay - 1 so backward phases
                            // are placed in forward time; 1 * 100 + 50 - 1 gives 149.
                            deltaio = totDataSz - 1 - deltain + meterParams.RSrdelays[closestDelay] - 1;
                        }
                    }

                    if (b == 0)
                    {
                        // Beat profile weights lower channels more: with three channels the
                        // weights are 4, 3 and 2.
                        for (int i = 0; i < meterParams.RSrdelays[closestDelay]; i++)
                        {
                            float weightedSum = 0;
                            for (int m = 0; m < channelCount; m++)
                            {
                                weightedSum += bandResonatorStates[m][i] * (channelCount + 1 - m);
                            }

                            pulseProfile[i] = weightedSum;
                        }
                    }
                    else
                    {
                        // The measure profile comes from the duple and triple pattern solver
                        // instead of a plain channel sum.
                        solvePattPhase(bandResonatorStates, meterParams.RSrdelays[closestDelay], ref pulseProfile);
                    }

                    // Entries past the period form a flat tail one below the first entry; with
                    // strict comparisons a flat tail produces no peaks.
                    float belowMinimum = pulseProfile[0] - 1;
                    for (int n = meterParams.RSrdelays[closestDelay]; n < pulseProfile.Length; n++)
                    {
                        pulseProfile[n] = belowMinimum;
                    }

                    // Slots with no peak stay at index 0.
                    peakPickHeight(pulseProfile, 15, phasePeakIndices);

                    // An out-of-range best peak is replaced by half the period.
                    if (phasePeakIndices[0] >= meterParams.RSrdelays[closestDelay])
                    {
                        phasePeakIndices[0] = Mathf.CeilToInt(meterParams.RSrdelays[closestDelay] / 2.0f);
                    }
                    // Any remaining out-of-range peak reuses the last valid one, so every
                    // candidate lies inside one period.
                    int lastValidPeak = 0;
                    for (int h = 0; h < 15; h++)
                    {
                        if (phasePeakIndices[h] >= meterParams.RSrdelays[closestDelay])
                        {
                            phasePeakIndices[h] = lastValidPeak;
                        }
                        else
                        {
                            lastValidPeak = phasePeakIndices[h];
                        }
                    }

                    float peakValue = 0;
                    for (int n = 0; n < 15; n++)
                    {
                        // Non-positive profile values get log(Single.Epsilon); padded duplicates
                        // share the same score.
                        if (pulseProfile[phasePeakIndices[n]] > 0)
                            peakValue = pulseProfile[phasePeakIndices[n]];
                        else
                            peakValue = 0;
                        phaseLogScores[n, b] = Mathf.Log(peakValue + Single.Epsilon);
                    }

                    for (int n = 0; n < 15; n++)
                    {
                        // Converts the peak position into a time in seconds plus half a frame.
                        // Example: 100 frames per second, deltaio 299, delay 50, peak 10 gives (1
                        // + 299 - 50 + 1 + 10)/100 + 0.005 = 2.615 s.
                        phaseCandidates[a, n, b] = 0.5f / meterParams.TFfsb + (1f + deltaio - meterParams.RSrdelays[closestDelay] + 1f + phasePeakIndices[n]) / meterParams.TFfsb;
                    }
                    // Stored so the next window wraps phase distances with this window's period.
                    windowDelays[a, b] = meterParams.RSrdelays[closestDelay];
                    // Phase continuity
                    if (a == 0)
                    {
                        for (int n = 0; n < 15; n++)
                            phaseCumulativeScores[a, n, b] = phaseLogScores[n, b];
                    }
                    else
                    {
                        for (int n = 0; n < 15; n++)
                        {
                            previousPhases[n] = phaseCandidates[a - 1, n, b];
                            currentPhases[n] = phaseCandidates[a, n, b];
                        }

                        // The previous window's period, in seconds, wraps the phase differences.
                        phaLogTransLikes(previousPhases, windowDelays[a - 1, b] / meterParams.TFfsb,
                            currentPhases, phaseTransitionSigma, ref phaseTransitions);

                        for (int i1 = 0; i1 < 15; i1++)
                            for (int i2 = 0; i2 < 15; i2++)
                                phaseTransitions[i1, i2] += phaseCumulativeScores[a - 1, i1, b];

                        for (int k = 0; k < 15; k++)
                        {
                            // Ties keep the lowest predecessor index.
                            float maxPhaVal = phaseTransitions[0, k];
                            int bestPhaseIdx = 0;
                            for (int i = 0; i < 15; i++)
                                if (maxPhaVal < phaseTransitions[i, k])
                                {
                                    maxPhaVal = phaseTransitions[i, k];
                                    bestPhaseIdx = i;
                                }

                            phaseCumulativeScores[a, k, b] = maxPhaVal; // actual cost of that path
                            phaseBacktrack[a - 1, k, b] = bestPhaseIdx; // preparation to backtrack
                        }

                        // Adds this window's local phase scores after the best predecessor is
                        // found.
                        for (int i = 0; i < phaseCumulativeScores.GetLength(1); i++)
                            phaseCumulativeScores[a, i, b] += phaseLogScores[i, b];
                    }
                }
            }
            #endregion

            #region Phase decoding

            // The beat phase path also fills level 2, so tatum pulses start on beat positions.
            for (int n = 0; n < 2; n++)
            {
                Backtrack(phaseCumulativeScores, phaseBacktrack, 15, n, ref bestPath);
                for (int a = 0; a < localWinCount; a++)
                {
                    finalPhaseEstimates[a, n] = phaseCandidates[a, bestPath[a], n];
                    if (n == 0)
                    {
                        finalPhaseEstimates[a, 2] = finalPhaseEstimates[a, n];
                    }
                }
            }
            #endregion

            // Copy back
            for (int n = 0; n < localWinCount; n++)
            {
                // Beats use level 0 periods and phases.
                periodTrack[n] = finalPeriodEstimates[n, 0];
                phaseTrack[n] = finalPhaseEstimates[n, 0];
            }
            meterPerPha2Pulse(periodTrack, phaseTrack, ref iBeats);
            for (int n = 0; n < finalPeriodEstimates.GetLength(0); n++)
            {
                periodTrack[n] = finalPeriodEstimates[n, 1];
                phaseTrack[n] = finalPhaseEstimates[n, 1];
            }
            // Measures use level 1.
            meterPerPha2Pulse(periodTrack, phaseTrack, ref iMeasures);
            for (int n = 0; n < finalPeriodEstimates.GetLength(0); n++)
            {
                periodTrack[n] = finalPeriodEstimates[n, 2];
                phaseTrack[n] = finalPhaseEstimates[n, 2];
            }
            // Tatums use tatum periods with the beat phases copied above.
            meterPerPha2Pulse(periodTrack, phaseTrack, ref iTatums);
            return true;
        }

        //Log-normal weighting of the periods around a center period
        void LogNormal(float[] periods, float ctrDelay, float sigRatio, float[] out_myVar)
        {
            // Log-normal density over periods: at the center period the exponent is 0, giving
            // 1/(period * sigRatio * sqrt(2π)).
            for (int n = 0; n < periods.Length; n++)
            {
                float myRatio = Mathf.Log(periods[n] / ctrDelay);
                out_myVar[n] = Mathf.Exp(-(myRatio * myRatio) / (2 * sigRatio * sigRatio)) / (periods[n] * sigRatio * sqrtTwoPi);
            }
        }

        // Finds the highest local maxima, sorted by height.
        public static bool peakPickHeight(float[] data, int size, int[] idx)
        {
            // Writes up to size local maxima indices sorted by descending height and returns false
            // when there are none. The ends count as peaks when higher than their one neighbor;
            // unused slots stay 0. data needs at least two entries.
            if (size < 1)
                return false;
            if (idx.Length < size)
            {
                Debug.LogError("Should not happen V.");
                idx = new int[size];
            }

            for (int n = 0; n < size; n++)
                idx[n] = 0; //clear

            // Strict comparisons mean flat plateaus yield no peak.
            bool[] peak = new bool[data.Length];
            var peakCount = 0;
            peak[0] = false;
            if (data[0] > data[1])
            {
                peak[0] = true;
                peakCount++;
            }
            peak[peak.Length - 1] = false;
            if (data[data.Length - 1] > data[data.Length - 2])
            {
                peak[peak.Length - 1] = true;
                peakCount++;
            }
            for (int i = 1; i < peak.Length - 1; i++)
            {
                if (data[i] > data[i + 1] && data[i] > data[i - 1])
                {
                    peak[i] = true;
                    peakCount++;
                }
                else
                    peak[i] = false;
            }
            if (peakCount > 0)
            {
                int[] packpeakpos = new int[peakCount];
                var idx1 = 0;
                for (int i = 0; i < peak.Length; i++)
                {
                    if (peak[i] == true)
                    {
                        packpeakpos[idx1] = i;
                        idx1++;
                    }
                }
                // Sorts peak positions by their data value, highest first.
                System.Array.Sort<int>(packpeakpos, (s, t) => data[t].CompareTo(data[s]));
                int copyCount = size;
                if (packpeakpos.Length < size)
                {
                    copyCount = packpeakpos.Length;
                }

                for (int m = 0; m < copyCount; m++)
                {
                    idx[m] = packpeakpos[m];
                }
                return true;
            }

            return false;
        }

        public void beatGivenTatum(float[] onsEnv, float tatum, float stdRatio, float[] tatumProfile, ref float[] estBeatEnv)
        {
            // The spread of each Gaussian scales with the base period, so for 0.2 s and ratio 0.3
            // it is 0.06 s.
            float stdTatum = stdRatio * tatum; // computing std of prior distribution given tatum
            // Nine multiples of the base period, so tatumProfile needs at least nine weights.
            int nProt = 9; // number of neighborhoods of prior distribution
            float sumTatumW = 0;
            for (int m = 0; m < tatumProfile.Length; m++)
            {
                sumTatumW += tatumProfile[m];
            }
            if (estBeatEnv == null || estBeatEnv.Length < onsEnv.Length)
            {
                Debug.Log("Hmm. should not happen.");
                estBeatEnv = new float[onsEnv.Length];
            }

            for (int n = 0; n < estBeatEnv.Length; n++)
            {
                estBeatEnv[n] = 0;
            }

            // Common factor normalizing the mixture by the profile's total weight.
            float phaseGMMweight = 1 / (Mathf.Sqrt(Mathf.PI * 2) * stdRatio * sumTatumW);
            for (int m = 0; m < nProt; m++)
            {
                for (int t = 0; t < onsEnv.Length; t++)
                {
                    // Distance to the (m+1)-th multiple in standard deviations; base 0.2 s and
                    // candidate 0.4 s give 0 at m = 1.
                    float x = (onsEnv[t] - tatum * (m + 1)) / stdTatum;
                    estBeatEnv[t] = estBeatEnv[t] + tatumProfile[m] * phaseGMMweight * Mathf.Exp(-0.5f * x * x);
                }
            }
        }

        /// <summary>
        /// Fills output[j, i] with -0.5*(log10(current/previous)/sigma)^2; a ratio of 2 with sigma
        /// 0.1 gives about -4.53, and equal periods give 0.
        /// </summary>
        void PeriodLogTransitions(float[] previous, int previousCount, float[] current, int currentCount, float sigma, ref float[,] output)
        {
            int rows = previousCount;
            int columns = currentCount;
            if (output == null || output.GetLength(0) < rows || output.GetLength(1) < columns)
            {
                Debug.Log("Unexpected. Check this.");
                output = new float[rows, columns];
            }
            for (int j = 0; j < rows; j++)
            {
                for (int i = 0; i < columns; i++)
                {
                    float logRatio = Mathf.Log10(current[i] / previous[j]) / sigma;
                    output[j, i] = -0.5f * logRatio * logRatio;
                }
            }
        }

        /// <summary>
        /// Builds duple and triple pattern scores for every circular offset within one period,
        /// stores their elementwise maximum in bestPhase and returns the offset of the maximum. The
        /// caller uses only bestPhase.
        /// </summary>
        public int solvePattPhase(float[][] bandStates, int period, ref float[] bestPhase)
        {
            //These are the kernels
            for (int n = 0; n < patternOffsets.Length; n++)
                patternOffsets[n] = Mathf.RoundToInt(0.01f + period * n / 4.0f);

            for (int n = 0; n < period; n++)
            {
                float weightedSum = 0;
                for (int m = 0; m < channelCount; m++)
                {
                    // Higher channels weigh more here, the reverse of the beat profile.
                    weightedSum += bandStates[m][n] * (m + 1);
                }
                weightedProfile[n] = weightedSum; // weighting
            }

            for (int n = 0; n < period; n++)
            {
                // Circular shifts keep every index inside one period.
                quarterShift[n] = (n + patternOffsets[1]) % period;
                halfShift[n] = (n + patternOffsets[2]) % period;
                threeQuarterShift[n] = (n + patternOffsets[3]) % period;
            }
            // Backup
            for (int n = 0; n < period; n++)
                scratchBuffer[n] = weightedProfile[n];
            for (int n = 0; n < period; n++)
                weightedProfile[n] = patternWeights[0] * scratchBuffer[quarterShift[n]] + patternWeights[1] * scratchBuffer[threeQuarterShift[n]];

            // Sum of the channel weights 1..channelCount, so the first-channel terms scale with
            // the weighted profile; four channels give 10.
            float localHigherM = 0;
            for (int n = 1; n <= channelCount; n++)
                localHigherM += n;

            for (int n = 0; n < period; n++)
                singleBandTerm[n] = localHigherM * patternWeights[2] * bandStates[0][n] + localHigherM * patternWeights[3] * bandStates[0][threeQuarterShift[n]];

            for (int n = 0; n < period; n++)
                duplePattern[n] = weightedProfile[n] + singleBandTerm[n];

            for (int n = 0; n < period; n++)
                weightedProfile[n] = patternWeights[4] * scratchBuffer[halfShift[n]] + patternWeights[5] * scratchBuffer[threeQuarterShift[n]];

            for (int n = 0; n < period; n++)
                singleBandTerm[n] = localHigherM * patternWeights[6] * bandStates[0][n] + localHigherM * patternWeights[7] * bandStates[0][threeQuarterShift[n]];

            for (int n = 0; n < period; n++)
                triplePattern[n] = weightedProfile[n] + singleBandTerm[n];

            // The duple pattern is scaled by the last weight before competing with the triple
            // pattern.
            for (int n = 0; n < period; n++)
                duplePattern[n] *= patternWeights[8];

            if (bestPhase == null || bestPhase.Length < period)
            {
                Debug.LogError("Should not happen part III");
                bestPhase = new float[period];
            }
            for (int n = 0; n < period; n++)
            {
                if (duplePattern[n] > triplePattern[n])
                    bestPhase[n] = duplePattern[n];
                else
                    bestPhase[n] = triplePattern[n];
            }

            float maxV = bestPhase[0];
            int idx = 0;
            for (int n = 0; n < period; n++)
            {
                if (maxV < bestPhase[n])
                {
                    maxV = bestPhase[n];
                    idx = n;
                }
            }
            return idx;
        }

        /// <summary>
        /// Log of wrapped gaussian likelihoods of the transitions between phase hypotheses.
        /// </summary>
        /// <param name="previousPhases">Phases of the previous window.</param>
        /// <param name="period">Period used to wrap the phase distance.</param>
        /// <param name="currentPhases">Phases of the current window.</param>
        /// <param name="ratioSTD">Std. dev relative to the period.</param>
        /// <param name="output">Output log-likelihoods.</param>
        public void phaLogTransLikes(float[] previousPhases, float period, float[] currentPhases, float ratioSTD, ref float[,] output)
        {
            int rows = previousPhases.Length;
            int columns = currentPhases.Length;

            if (output == null || output.GetLength(0) != rows || output.GetLength(1) != columns)
            {
                Debug.LogError("Should not happend part IV");
                output = new float[rows, columns];
            }

            // Log of the Gaussian normalization with the relative deviation.
            float logPrefactor = Mathf.Log(1f / (sqrtTwoPi * ratioSTD));

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    //Get the distance of phase
                    float phaseDistance = (Mathf.Abs(currentPhases[j] - previousPhases[i]) + period / 2) % period - period / 2;
                    // Relative deviation; 0.05 in 0.5 with ratio 0.1 gives 1 and a score of -0.5
                    // plus the prefactor.
                    float normalized = phaseDistance / period / ratioSTD;
                    output[i, j] = -0.5f * normalized * normalized + logPrefactor;
                }
            }
        }

        //Converts period,phases to times.
        public void meterPerPha2Pulse(float[] periods, float[] phases, ref float[] pulses)
        {
            // Turns per-window periods and phases into pulse times: emits each window's phase,
            // fills whole periods until half a period before the next phase, then skips later
            // windows whose phase lies within half a period of the previous one. Example: phases
            // 1.0, 2.02, 3.0 with period 0.5 give 1.0, 1.5, 2.02, 2.52, 3.0.
            int insertAt = 0; //Target array index

            int n = 0;
            while (n < phases.Length)
            {
                pulseBuffer[insertAt] = phases[n];
                if (insertAt < pulseBuffer.Length - 1)
                    insertAt++;
                if (n < phases.Length - 1)
                {
                    for (float m = 1;
                        phases[n] + m * periods[n] < phases[n + 1] - 0.5f * periods[n];
                        m++)
                    {
                        pulseBuffer[insertAt] = phases[n] + m * periods[n];
                        insertAt++;
                    }
                }
                n++;
                // Skipping near-duplicate phases prevents pulses closer than half a period.
                for (; n < phases.Length && phases[n] < phases[n - 1] + 0.5f * periods[n - 1]; n++)
                {
                }
            }
            // Exact-length copy out of the shared buffer.
            pulses = new float[insertAt];
            for (int i = 0; i < insertAt; i++)
                pulses[i] = pulseBuffer[i];
        }

        /// <summary>
        /// Viterbi readout: picks the best final state, ties going to the lowest index, then
        /// follows backPointers, where backPointers[n, s] is the best state at n for state s at n +
        /// 1.
        /// </summary>
        private void Backtrack(float[,,] scores, int[,,] backPointers, int stateCount, int level, ref int[] path)
        {
            int frameCount = scores.GetLength(0);
            if (path.Length != frameCount)
            {
                Debug.Log("Unexpected. Check.");
                path = new int[frameCount];
            }

            float bestScore = scores[frameCount - 1, 0, level];
            path[frameCount - 1] = 0;
            for (int n = 0; n < stateCount; n++)
            {
                if (bestScore < scores[frameCount - 1, n, level])
                {
                    bestScore = scores[frameCount - 1, n, level];
                    path[frameCount - 1] = n;
                }
            }
            for (int n = frameCount - 2; n >= 0; n--)
                path[n] = backPointers[n, path[n + 1], level];
        }

        /// <summary>
        /// Transposes band envelopes into [frame, channel], summing MLcombineAdjBands adjacent
        /// bands per channel; with 8 bands in pairs, channel 1 holds bands 2 and 3.
        /// </summary>
        void GetChannelSamples(Onsets.Result bandEnvs, float[,] channelData, int channels, int combineCount)
        {
            if (bandEnvs == null)
            {
                Debug.LogError("bandEnvs == null");
                return;
            }
            int totalData = bandEnvs.Frames;
            if (channelData == null)
            {
                channelData = new float[totalData, channels];
            }

            // When no combining is needed the bands are copied straight across.
            if (bandEnvs.Bands == channels)
            {
                for (int k = 0; k < totalData; k++)
                    for (int i = 0; i < channels; i++)
                        channelData[k, i] = bandEnvs[i, k];
                return;
            }
            for (int k = 0; k < totalData; k++)
            {
                for (int i = 0; i < channels; i++)
                {
                    int addFrom = i * meterParams.MLcombineAdjBands;
                    float sum = 0;
                    for (int m = 0; m < meterParams.MLcombineAdjBands; m++)
                        sum += bandEnvs[m + addFrom, k];
                    channelData[k, i] = sum;
                }
            }
        }

        /// <summary>
        /// Each column is shifted to zero mean over all frames.
        /// </summary>
        void SubtractColumnMeans(float[,] data)
        {
            int length2 = data.GetLength(1);
            for (int n = 0; n < length2; n++)
            {
                float mean = 0;
                int length1 = data.GetLength(0);
                for (int m = 0; m < length1; m++) mean += data[m, n];
                mean /= data.GetLength(0);
                for (int m = 0; m < length1; m++) data[m, n]
                    -= mean;
            }
        }

        /// <summary>
        /// Zeros the carried resonance and energy so a new pass does not inherit the previous one.
        /// </summary>
        void ClearMemory(float[,] matrix, float[] vector)
        {
            for (int n = 0; n < matrix.GetLength(0); n++)
            {
                for (int m = 0; m < matrix.GetLength(1); m++)
                    matrix[n, m] = 0; // clean for next run
            }

            for (int n = 0; n < vector.Length; n++)
            {
                vector[n] = 0;
            }
        }

        /// <summary>
        /// Mean across channels per delay; a single channel is copied.
        /// </summary>
        void AverageChannels(float[,] resonance, float[] dataVec)
        {
            if (channelCount == 1)
            {
                for (int n = 0; n < dataVec.Length; n++)
                    dataVec[n] = resonance[n, 0];
            }
            else
            {
                float scale = 1.0f / channelCount;
                for (int m = 0; m < delayCount; m++)
                {
                    dataVec[m] = 0;
                    for (int n = 0; n < channelCount; n++) dataVec[m] += resonance[m, n];
                    dataVec[m] *= scale;
                }
            }
        }

        /// <summary>
        /// Sizes the per-call tables by window count: 15 phase candidates and 2 levels for phases,
        /// twice the period candidates and 3 levels for periods.
        /// </summary>
        void AllocateTrackingBuffers(int localWinCount, int phaseCandidateCount, int periodCandidateCount)
        {
            phaseCandidates = new float[localWinCount, 15, 2]; // 2 = beat + measure
            phaseCumulativeScores = new float[localWinCount, 15, 2];
            phaseBacktrack = new int[localWinCount, 15, 2];
            windowDelays = new float[localWinCount, 2];
            phaseLogScores = new float[15, 2];

            periodCandidates = new float[localWinCount, 2 * periodCandidateCount, 3];
            periodLogScores = new float[localWinCount, 2 * periodCandidateCount, 3];
            periodCumulativeScores = new float[localWinCount, 2 * periodCandidateCount, 3];
            periodBacktrack = new int[localWinCount, 2 * periodCandidateCount, 3];

            bestPath = new int[localWinCount];
            finalPeriodEstimates = new float[localWinCount, 3];
            finalPhaseEstimates = new float[localWinCount, 3];
            isBackwardEstimate = new bool[localWinCount, 3];
        }

        /// <summary>
        /// Processes one window of one channel set through the resonator banks and writes per-delay
        /// mean resonance and offsets for that window. It must be called in window order with
        /// atBeginning true first, since resonator state, carried memory and framesSinceReset
        /// persist between calls.
        /// </summary>
        private void ComputeWindowFeatures(float[,] channelData,
            int windowIdx,          // window index (between 0 and windowCount - 1)
            int hopSize,            // length of the windows
            int windowCount,        // total number of windows
            float memoryDecay,
            bool atBeginning,
            bool isBackward,
            bool suport4OfflineMode,
            float[] fallbackMean,
            float[] fallbackOffsets,
            float[][] meanStore = null,
            float[][] offsetStore = null)
        {
            int totDataSz = channelData.GetLength(0);
            int nBands = channelData.GetLength(1);

            if (atBeginning)
            {
                // Filterbank starts out fresh
                for (int m = 0; m < nBands; m++)
                {
                    bandResonators[m].Reset();
                }
                ClearMemory(resonanceMemory, inputEnergyMemory);
                framesSinceReset = 0;
            }
            else
            {
                framesSinceReset++;
            }

            // Calculate range of frames in this block
            int startIdx = isBackward ? totDataSz - windowCount * hopSize + windowIdx * hopSize : windowIdx * hopSize;
            for (int n = 0; n < frameIndices.Length; n++)
                frameIndices[n] = startIdx + n;

            float[] meanResonance;
            float[] resonanceOffsets;
            if (isBackward)
            {
                // Backward results are stored at the mirrored index so they line up with forward
                // window numbers.
                if (meanStore[windowCount - 1 - windowIdx] == null
                    || meanStore[windowCount - 1 - windowIdx].Length != delayCount)
                {
                    meanStore[windowCount - 1 - windowIdx] = new float[delayCount];
                    offsetStore[windowCount - 1 - windowIdx] = new float[delayCount];
                }
                meanResonance = meanStore[windowCount - 1 - windowIdx];
                resonanceOffsets = offsetStore[windowCount - 1 - windowIdx];
            }
            else if (meanStore != null)
            {
                if (meanStore[windowIdx] == null || meanStore[windowIdx].Length != delayCount)
                {
                    meanStore[windowIdx] = new float[delayCount];
                    offsetStore[windowIdx] = new float[delayCount];
                }
                meanResonance = meanStore[windowIdx];
                resonanceOffsets = offsetStore[windowIdx];
            }
            else
            {
                meanResonance = fallbackMean;
                resonanceOffsets = fallbackOffsets;
            }

            for (int n = 0; n < delayCount; n++)
            {
                // Baseline energy after the window's elapsed frames: RSrpowers times 1 minus alpha
                // to the power 2*ceil(elapsed/delay). Example: alpha 0.9, delay 50, hop 100,
                // window 0 gives ceil(101/50) = 3, decay 0.729, offset about 0.469 times the
                // power; later windows approach the full power.
                float decay = Mathf.Pow(meterParams.RSralphas[n], Mathf.Ceil((1f + (windowIdx + 1) * hopSize) / meterParams.RSrdelays[n]));
                resonanceOffsets[n] = meterParams.RSrpowers[n] * (1 - decay * decay);
            }

            for (int band = 0; band < nBands; band++)
            {
                int lastFrame = totDataSz - 1;
                if (isBackward)
                {
                    for (int i = 0; i < frameIndices.Length; i++)
                        bandSamples[i] = channelData[lastFrame - frameIndices[i], band];
                }
                else
                {
                    for (int i = 0; i < frameIndices.Length; i++)
                        bandSamples[i] = channelData[frameIndices[i], band];
                }

                float inputEnergy = 0f;
                // Runs the whole window through the bank, giving per-delay outputs and energies
                // plus the input energy.
                bandResonators[band].Process(bandSamples, out inputEnergy, resonatorOutput, resonatorEnergies);
                for (int n = 0; n < delayCount; n++)
                {
                    // Adds the decayed output of the previous window and stores the sum for the
                    // next one.
                    resonatorOutput[n] += memoryDecay * resonanceMemory[n, band];
                    resonanceMemory[n, band] = resonatorOutput[n];
                }
                inputEnergy += memoryDecay * inputEnergyMemory[band];
                inputEnergyMemory[band] = inputEnergy;

                // Energies are normalized by the accumulated input energy scaled by 1 -
                // EIrframeSz.
                float normalization = 1f / (inputEnergy * (1f - meterParams.EIrframeSz));
                for (int n = 0; n < delayCount; n++)
                {
                    float value = normalization * resonatorEnergies[n] - resonanceOffsets[n];
                    // Energy below the baseline offset is clamped to zero.
                    if (value < 0f)
                        value = 0f;
                    resonatorOutput[n] = value;
                    bandResonance[n, band] = resonatorOutput[n];
                }
            }
            AverageChannels(bandResonance, meanResonance);

            if (suport4OfflineMode)
            {
                // The offline warm-up ramp uses the count of windows since reset.
                float scale = WarmUpScale(isBackward, framesSinceReset);
                if (scale != 1)
                    for (int n = 0; n < delayCount; n++)
                        meanResonance[n] *= scale;
            }

            // Backward features are weighted down relative to forward ones.
            if (isBackward)
            {
                for (int n = 0; n < delayCount; n++)
                    meanResonance[n] *= backwardDiscount;
            }
        }

        /// <summary>
        /// Returns a factor below 1 until 2*RSRhalfTime frames have elapsed, ramping linearly;
        /// forward windows count elapsed time at backwardDiscount speed. Example: 100 frames per
        /// second, half time 300 frames, third forward window: 0.8*3*100 = 240, scale 0.4.
        /// </summary>
        float WarmUpScale(bool isBackward, int windowsSinceReset)
        {
            float discount = isBackward ? 1.0f : backwardDiscount;
            float elapsedFrames = discount * (windowsSinceReset + 1) * meterParams.TFfsb / localWindowSec;
            if (elapsedFrames < 2 * meterParams.RSRhalfTime)
            {
                return elapsedFrames / (2f * meterParams.RSRhalfTime);
            }
            return 1;
        }

        /// <summary>
        /// Mean over only the first count entries, also subtracted only there.
        /// </summary>
        void SubtractMean(float[] data, int count)
        {
            float mean = 0;
            for (int n = 0; n < count; n++)
            {
                mean += data[n];
            }
            mean /= count;
            for (int n = 0; n < count; n++)
            {
                data[n] -= mean;
            }
        }

        /// <summary>
        /// Copies the period and score at each peak index; indices outside the scores repeat the
        /// last valid pair, starting from periods[0] and Single.Epsilon.
        /// </summary>
        private void GatherPeaks(int[] indices, int count, float[] periods, float[] scores,
            float[] outPeriods, float[] outScores)
        {
            float lastPeriod = periods[0];
            float lastScore = Single.Epsilon;
            for (int n = 0; n < count; n++)
            {
                if (indices[n] < scores.Length)
                {
                    outPeriods[n] = periods[indices[n]];
                    outScores[n] = scores[indices[n]];
                    lastPeriod = outPeriods[n];
                    lastScore = outScores[n];
                }
                else
                {
                    outPeriods[n] = lastPeriod;
                    outScores[n] = lastScore;
                }
            }
        }

        /// <summary>
        /// Places each delay's resonance at frame delay - 1, removes the mean of the first maxDelay
        /// entries, windows them and takes the real FFT; magnitudes up to 20 Hz, or Nyquist if
        /// lower, fill resonanceSpectrum scaled by 1/delayCount.
        /// </summary>
        private void ComputeResonanceSpectrum(float[] meanResonance)
        {
            for (int n = 0; n < fftSize; n++) fftBuffer[n] = 0;
            for (int n = 0; n < delayCount; n++)
            {
                fftBuffer[meterParams.RSrdelays[n] - 1] = meanResonance[n];
            }
            SubtractMean(fftBuffer, maxDelay);

            for (int n = 0; n < maxDelay; n++) fftBuffer[n] *= fftWindow[n] * (float)fftSize;

            // Transform in place; bin 0 sits at index 0 and bin n at indices 2n and 2n+1, as read
            // below.
            fft.RealFFT(fftBuffer);

            // Example: 100 frames per second gives 20/100 = 0.2, so with fftSize 512 the spectrum
            // keeps 1 + 102 = 103 bins.
            float maxFreqRatio = meterParams.TFfsb / 2 > 20f ? 20f / meterParams.TFfsb // 20Hz limit
                : 0.5f; // Nyquist limit

            int binCount = 1 + Mathf.RoundToInt(fftSize * maxFreqRatio);
            float scale = 1.0f / delayCount;
            resonanceSpectrum[0] = scale * fftBuffer[0];
            for (int n = 1, m = 2; n < binCount; n++, m += 2)
                resonanceSpectrum[n] = scale * Mathf.Sqrt(fftBuffer[m] * fftBuffer[m] + fftBuffer[m + 1] * fftBuffer[m + 1]);
        }
    }
}
