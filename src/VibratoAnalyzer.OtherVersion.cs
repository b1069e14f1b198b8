/*
 * Estimates vibrato rate and depth from the evaluator's per-frame pitch stream. Each evaluation
 * update converts the MIDI pitch to Hz and pushes it, along with the activity level, into
 * FFTLength-sized buffers. Once the buffer is full and enough updates have passed, it runs a
 * windowed, activity-weighted FFT over that pitch history. It then takes the first strong peak in
 * the 4–12 Hz band and stores the peak's rate and normalised magnitude in short histories. The
 * history averages and a started flag go out through the static OnFrameReady event, and short
 * activity means go to OnActivityUpdate. Updates only flow between Attach and Detach.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using MeterTracker = Drasaren.MeterTracker.MeterTracker;
using Evaluator = Drasaren.WelEvaluator.WelEvaluator;
using VoiceEvaluator = Drasaren.WelEvaluator.VoiceEvaluator;
using VoiceEvaluationState = Drasaren.WelEvaluator.VoiceEvaluationState;
using VectorAPI = Drasaren.VectorToolsAPI.VectorAPI;
using FrequencyScale = Drasaren.DSPUtilities.FrequencyScale;
using MathAPI = Drasaren.DSPUtilities.MathAPI;
using FFTHandle = Drasaren.FFT.FFTHandle;

/// <summary>
/// Analyze up-down vibrato of the singer
/// </summary>
public class VibratoAnalyzer
{
    private const float AnalysisWindowLength = 1.5f; // in seconds
    private readonly float? stateIndex;

    private const float PrefilterCoefficient = 0.91f;

    // The expected vibrato frequency range in Hz
    private const float MaxVibratoFrequency = 12f;
    private const float MinVibratoFrequency = 4f;

    private const int VibratoStartCount = 4;
    private const int VibratoStopCount = 2;
    private const float MinPeakMagnitude = 2f;
    private const float MinVoiceActivity = 0.4f;

    // Find up to this many peaks for analysis
    private const int PeakCount = 10;

    // The amount of history to keep about the signal so far
    private const int FrequencyHistoryLength = 10;
    private const int AmplitudeHistoryLength = 10;
    private const int ActivityMeanLength = 5;

    private readonly int FFTLength; // in # of samples
    private readonly float fvoiceFrequency;
    private readonly int halfOfSlice;
    private readonly FFTHandle handle;

    public static event FrameHandler<float, float, bool> OnFrameReady;
    public static event ActivityHandler<float> OnActivityUpdate;

    // past FFT analysis windows
    private RingBuffer voiceBuffer; // contains sample
    private RingBuffer activityLevelBuffer; // contains activity level

    // final analysis results buffers
    private RingBuffer frequencyBuffer;  // contains frequency
    private RingBuffer amplitudeBuffer;  // contains amplitude

    // temp buffers
    private float[] windowBuffer;
    private float[] magnitudes;
    private int[] peaks;

    private int framesMissed;
    private bool vibratoStarted;

    public VibratoAnalyzer()
    {
        // The FFT length is the number of pitch frames in 1.5 s, rounded and passed through
        // NearestPowerOfTwo.
        FFTLength = MathAPI.NearestPowerOfTwo(Mathf.RoundToInt(AnalysisWindowLength / VoiceEvaluator.FrameHopSeconds));
        // Sets the number of updates between analyses, so successive windows overlap. For example,
        // with FFTLength 128 this is round(11.52) = 12 frames.
        halfOfSlice = (int) Mathf.Round(0.089999974f * FFTLength);
        // This is the pitch track's sample rate in frames per second, used to turn FFT bin indices
        // into Hz.
        fvoiceFrequency = 1f / VoiceEvaluator.FrameHopSeconds;

        VoiceEvaluationState.BuildIndex(stateIndex);

        voiceBuffer = new RingBuffer(FFTLength);
        activityLevelBuffer = new RingBuffer(FFTLength);
        frequencyBuffer = new RingBuffer(FrequencyHistoryLength);
        amplitudeBuffer = new RingBuffer(AmplitudeHistoryLength);

        magnitudes = new float[FFTLength];
        peaks = new int[PeakCount];
        handle = FFTHandle.GetInstance(FFTLength);

        // Fills windowBuffer with a Hann window of FFTLength points, applied to every analysed
        // window.
        WindowFunction.Initialize(ref windowBuffer, WindowFunctionType.Hann, FFTLength, WindowFunctionSegment.Normal);
    }

    public void Attach(Evaluator evaluator)
    {
        // Clearing first disposes any earlier subscription, so only the latest evaluator feeds
        // this analyzer.
        subscriptions.Clear();
        subscriptions.Add(evaluator.VoiceEvaluationUpdated.Subscribe(OnVoiceEvaluationUpdated));
    }

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    public void Detach()
    {
        subscriptions.Clear();
    }

    private void OnVoiceEvaluationUpdated(VoiceEvaluationState state)
    {
        // Counts updates since the last analysis; it is reset to 0 after each analysis.
        framesMissed++;

        var activityLevel = state.ActivityLevel;
        var voiceFrequency = FrequencyScale.MidiNoteToHz(state.AccurateMidiValue);

        voiceBuffer.putElement(voiceFrequency);
        activityLevelBuffer.putElement(activityLevel);

        // Fires on every update with the mean of the last 5 activity levels, or of fewer while the
        // buffer is still filling.
        OnActivityUpdate?.Invoke(activityLevelBuffer.ArithmeticMean(ActivityMeanLength));

        // Analysis needs a full pitch window and at least halfOfSlice new frames since the
        // previous analysis.
        var completeFrame = framesMissed >= halfOfSlice && voiceBuffer.Count == FFTLength;

        if (completeFrame)
        {
            // Analyze modifies its arrays in place, so it gets each buffer's copy array and the
            // histories stay intact.
            Analyze(voiceBuffer.copyElements(), activityLevelBuffer.copyElements());

            // This local shadows the field of the same name. It holds the mean vibrato rate over
            // the stored history, or 0 when the history is empty.
            var fvoiceFrequency = frequencyBuffer.Count > 0 ? frequencyBuffer.ArithmeticMean() : 0f;
            var fvoiceFrequencyRange = amplitudeBuffer.Count > 0 ? amplitudeBuffer.ArithmeticMean() : 0f;

            // Hysteresis: vibrato counts as started once more than 4 rates are stored. It stops
            // only when failed analyses have trimmed the history below 2.
            if (!vibratoStarted && frequencyBuffer.Count > 4)
            {
                vibratoStarted = true;
            }
            else if (vibratoStarted && frequencyBuffer.Count < 2)
            {
                vibratoStarted = false;
            }

            if (OnFrameReady != null)
            {
                OnFrameReady(fvoiceFrequency, fvoiceFrequencyRange, vibratoStarted);
            }

            framesMissed = 0;
        }
    }

    /// <summary>
    /// Sums the activity weights times the window and returns (FFTLength/2) divided by that sum.
    /// This scales a peak magnitude into a depth value.
    /// </summary>
    float GetAmplitudeNormalization(float[] weights)
    {
        float value = 0f;
        for (int i = 0; i < FFTLength; i++)
        {
            value += weights[i] * windowBuffer[i];
        }

        value = (FFTLength / 2f) / value;
        return value;
    }

    /// <summary>
    /// Multiplies each magnitude by its bin index, boosting higher bins. Bins 0 and 1 are zeroed so
    /// DC and the lowest bin are never picked.
    /// </summary>
    void WeightByIndex(float[] values)
    {
        for (int i = 0; i < values.Length; i++)
        {
            values[i] *= i;
        }

        values[0] = values[1] = 0f;
    }

    void Analyze(float[] samples, float[] weights)
    {
        // Remove DC
        VectorAPI.AddScalarToVector(samples, -samples.Average());

        // Apply window 
        VectorAPI.ElementWiseMultiply(samples, windowBuffer, samples);

        // Use envelope as weights
        VectorAPI.ElementWiseMultiply(samples, weights, samples);


        // The real FFT overwrites samples in place, and the result is then read as interleaved
        // complex pairs for FFTLength/2 bins.
        handle.RealFFT(samples);

        VectorAPI.GetMagnitudesOfInterleavedComplexValues(samples, magnitudes, FFTLength / 2);
        WeightByIndex(magnitudes);

        // This is the bin width in Hz. For example, at 80 frames/s and FFTLength 128 it is 0.625
        // Hz, so the 4–12 Hz band covers bins 7 (4.375 Hz) to 19 (11.875 Hz).
        var fHzPerInd = fvoiceFrequency / FFTLength;

        // Get maximum peaks
        peaks.Fill(0);
        // peaks is zeroed first so unused slots read as bin 0, which is 0 Hz and outside the band.
        MeterTracker.peakPickHeight(magnitudes, PeakCount, peaks);

        // pick the first peak between 4Hz and 12Hz
        var indPickedSteppedPeak = findValueInAbsoluteValueRange(peaks, MinVibratoFrequency, MaxVibratoFrequency, fHzPerInd);
        // return 0 if the signal weight is very low
        indPickedSteppedPeak = magnitudes[indPickedSteppedPeak] < 2f ? 0 : indPickedSteppedPeak;

        // With no in-band peak, or a peak magnitude under 2, the index is 0. The rate is then 0
        // and is rejected below.
        var fvibratoFrequency = indPickedSteppedPeak * fHzPerInd;

        // This is the latest activity level, the last element of the weight window, not an
        // average.
        var voiceActivityMean = weights.Last();

        // The rate must be strictly above 4 Hz, so a peak at exactly 4 Hz passes the band search
        // but is rejected here.
        if (fvibratoFrequency > MinVibratoFrequency && voiceActivityMean > MinVoiceActivity)
        {
            frequencyBuffer.putElement(fvibratoFrequency);
            // The depth is the picked peak magnitude scaled by the normalisation for the current
            // weights.
            var fvibratoRange = magnitudes[indPickedSteppedPeak] * GetAmplitudeNormalization(weights);
            amplitudeBuffer.putElement(fvibratoRange);
        }
        else
        {
            // A failed analysis drops the oldest stored rate and depth, shrinking each history by
            // one. Nothing happens when a history is empty.
            frequencyBuffer.removeElementAt(0);
            amplitudeBuffer.removeElementAt(0);
        }
    }

    /// <summary>
    /// Returns the first listed peak index whose frequency lies inclusively within [minFrequency,
    /// maxFrequency], or 0 if none does.
    /// </summary>
    private int findValueInAbsoluteValueRange(int[] peaks, float minFrequency, float maxFrequency, float fHzPerInd)
    {
        var pickedInd = 0;

        for (int i = 0; i < peaks.Length; i++)
        {
            var frequency = peaks[i] * fHzPerInd;
            if (frequency >= minFrequency && frequency <= maxFrequency)
            {
                pickedInd = peaks[i];
                break;
            }
        }

        return pickedInd;
    }

    /// <summary>
    /// A fixed-capacity buffer that keeps elements oldest-first in elements[0..Count-1]. When full,
    /// a put shifts everything left and drops the oldest value.
    /// </summary>
    private class RingBuffer
    {
        private float[] elements;
        private float[] elementsCopy;

        public RingBuffer(int capacity)
        {
            elements = new float[capacity];
            elementsCopy = new float[capacity];
            Count = 0;
        }

        public int Count { get; private set; }

        private bool isFull()
        {
            return Count == elements.Length;
        }

        public float[] copyElements()
        {
            // Copies the whole array into one reused array, so each call overwrites the array
            // returned by the previous call.
            Array.Copy(elements, elementsCopy, elements.Length);
            return elementsCopy;
        }

        public float ArithmeticMean(int? lastCount = null)
        {
            // Averages the newest min(lastCount, Count) elements, e.g. Count 3 with lastCount 5
            // averages all 3. Count must be nonzero, so callers check Count or call right after a
            // put.
            var count = !lastCount.HasValue || lastCount.Value > Count ? Count : lastCount.Value;
            var start = Count - count;
            var slice = new ArraySlice(elements, start, count);
            return VectorAPI.SumOfElements(slice) / count;
        }

        public void putElement(float value)
        {
            int index;
            if (isFull())
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    elements[i] = elements[i + 1];
                }
                index = Count - 1;
            }
            else
            {
                index = Count;
                Count++;
            }
            elements[index] = value;
        }

        /// <summary>
        /// Shifts later elements down over the index and zeroes the vacated last slot. Calls on an
        /// empty buffer are ignored.
        /// </summary>
        public void removeElementAt(int index)
        {
            if (Count == 0)
            {
                return;
            }
            for (int i = index; i < Count - 1; i++)
            {
                elements[i] = elements[i + 1];
            }
            elements[Count - 1] = 0f;
            Count--;
        }
    }

    public delegate void ActivityHandler<T>(T value);
    public delegate void FrameHandler<T, U, V>(T frequency, U amplitude, V vibratoStarted);
}
