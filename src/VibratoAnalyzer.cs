/*
 * Detects vibrato in a singer's pitch. Each voice evaluation frame pushes pitch and activity into
 * rolling windows. Once a window is full and enough frames have passed, the pitch curve goes
 * through an FFT, and the first qualifying peak between 4 and 12 Hz is taken as the vibrato rate.
 * Rates and depths are averaged over short histories, and hysteresis on their count decides
 * whether vibrato is on. Results go out through static events heard by every subscriber.
 */
using System;
using System.Linq;
using Drasaren.DSPUtilities;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;

public class VibratoAnalyzer
{
    public delegate void ActivityCallback<T>(T activity);
    public delegate void FrameCallback<T, U, V>(T frequency, U depth, V hasVibrato);

    private const float WindowLengthSeconds = 1.5f;
    private const float EvaluationIndexThreshold = 0.15f;
    private const float WindowOverlap = 0.91f;
    private const float MaxVibratoFrequency = 12f;
    private const float MinVibratoFrequency = 4f;
    private const int VibratoOnFrameCount = 4;
    private const int VibratoOffFrameCount = 2;
    private const float MinPeakMagnitude = 2f;
    private const float MinActivity = 0.4f;
    private const int FrequencyHistoryLength = 10;
    private const int DepthHistoryLength = 10;
    private const int MaxPeakCount = 10;
    private const int ActivityAveragingFrames = 5;

    public static event FrameCallback<float, float, bool> OnFrameReady;
    public static event ActivityCallback<float> OnActivityUpdate;

    private readonly FFTHandle fft;
    private readonly int windowSize;
    private readonly float frameRate;
    private readonly int hopSize;

    private RollingBuffer pitchBuffer;
    private RollingBuffer activityBuffer;
    private RollingBuffer frequencyHistory;
    private RollingBuffer depthHistory;

    private float[] window;
    private float[] magnitudes;
    private int[] peakIndices;
    private int framesSinceAnalysis;
    private bool hasVibrato;

    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    public VibratoAnalyzer()
    {
        // The window holds about 1.5 s of evaluation frames rounded to a power of two for the FFT,
        // and the hop is 9% of it. A 128-frame window, for example, gives a hop of round(0.09 ×
        // 128) = round(11.52) = 12 frames between analyses.
        windowSize = MathAPI.NearestPowerOfTwo(Mathf.RoundToInt(WindowLengthSeconds / VoiceEvaluator.FrameHopSeconds));
        hopSize = (int)Mathf.Round((1f - WindowOverlap) * windowSize);
        frameRate = 1f / VoiceEvaluator.FrameHopSeconds;

        VoiceEvaluationState.BuildIndex(EvaluationIndexThreshold);

        pitchBuffer = new RollingBuffer(windowSize);
        activityBuffer = new RollingBuffer(windowSize);
        frequencyHistory = new RollingBuffer(FrequencyHistoryLength);
        depthHistory = new RollingBuffer(DepthHistoryLength);

        magnitudes = new float[windowSize];
        peakIndices = new int[MaxPeakCount];

        fft = FFTHandle.GetInstance(windowSize);
        WindowFunction.Initialize(ref window, default(WindowFunctionType), windowSize, default(WindowFunctionSegment));
    }

    #region Public methods
    public void Initialize(WelEvaluator evaluator)
    {
        // Clearing first means repeated calls leave a single subscription, to the latest
        // evaluator.
        subscriptions.Clear();
        subscriptions.Add(evaluator.VoiceEvaluationUpdated.Subscribe(OnVoiceEvaluation));
    }

    public void Cleanup()
    {
        subscriptions.Clear();
    }
    #endregion Public methods

    #region Analysis
    private void OnVoiceEvaluation(VoiceEvaluationState state)
    {
        framesSinceAnalysis++;

        float activity = state.ActivityLevel;
        float pitchHz = FrequencyScale.MidiNoteToHz(state.AccurateMidiValue);

        pitchBuffer.Add(pitchHz);
        activityBuffer.Add(activity);

        if (OnActivityUpdate != null)
        {
            // Reports the mean of the last 5 activity values on every frame, or of fewer while the
            // buffer fills.
            OnActivityUpdate(activityBuffer.Average(ActivityAveragingFrames));
        }

        bool readyToAnalyze = framesSinceAnalysis >= hopSize && pitchBuffer.Count == windowSize;
        if (readyToAnalyze)
        {
            // GetCopy hands out each buffer's one reusable copy array, so Analyze can overwrite it
            // in place without touching the rolling data.
            Analyze(pitchBuffer.GetCopy(), activityBuffer.GetCopy());

            float frequency = frequencyHistory.Count > 0 ? frequencyHistory.Average() : 0f;
            float depth = depthHistory.Count > 0 ? depthHistory.Average() : 0f;

            // Vibrato switches on once more than 4 detections are in the history and off only when
            // fewer than 2 remain. Each failed analysis removes just the oldest entry, so with 5
            // entries it takes 4 failures in a row to turn vibrato off.
            if (!hasVibrato && frequencyHistory.Count > VibratoOnFrameCount)
            {
                hasVibrato = true;
            }
            else if (hasVibrato && frequencyHistory.Count < VibratoOffFrameCount)
            {
                hasVibrato = false;
            }

            if (OnFrameReady != null)
            {
                OnFrameReady(frequency, depth, hasVibrato);
            }

            framesSinceAnalysis = 0;
        }
    }

    private float GetAmplitudeNormalization(float[] activity)
    {
        float sum = 0f;
        for (int i = 0; i < windowSize; i++)
        {
            sum += activity[i] * window[i];
        }
        // Compensates the peak magnitude for the window and activity weighting applied to the
        // pitch before the FFT.
        sum = windowSize / 2f / sum;
        return sum;
    }

    private void WeightByBinIndex(float[] spectrum)
    {
        for (int i = 0; i < spectrum.Length; i++)
        {
            // Scaling by bin index favours faster oscillation over slow drift; bins 0 and 1 are
            // zeroed so they can never win.
            spectrum[i] = spectrum[i] * i;
        }
        spectrum[0] = spectrum[1] = 0f;
    }

    private void Analyze(float[] pitch, float[] activity)
    {
        // Removing the mean leaves only the movement around the note; the window tapers the edges
        // and the activity weight damps quiet frames.
        VectorAPI.AddScalarToVector(pitch, -pitch.Average());
        VectorAPI.ElementWiseMultiply(pitch, window, pitch);
        VectorAPI.ElementWiseMultiply(pitch, activity, pitch);

        fft.RealFFT(pitch);
        VectorAPI.GetMagnitudesOfInterleavedComplexValues(pitch, magnitudes, windowSize / 2, true);
        WeightByBinIndex(magnitudes);

        // At 100 frames per second and a 128-frame window, for example, each bin spans about 0.78
        // Hz, so 4–12 Hz covers bins 6 to 15.
        float hzPerBin = frameRate / windowSize;

        peakIndices.Fill(0);
        Drasaren.MeterTracker.MeterTracker.peakPickHeight(magnitudes, MaxPeakCount, peakIndices);

        int peakBin = FindFirstPeakInRange(peakIndices, MinVibratoFrequency, MaxVibratoFrequency, hzPerBin);
        // Bin 0 stands for no vibrato: it is returned when no peak is in range, and its zeroed
        // magnitude keeps it at 0.
        peakBin = magnitudes[peakBin] < MinPeakMagnitude ? 0 : peakBin;

        float vibratoFrequency = peakBin * hzPerBin;
        float currentActivity = activity.Last();

        // A detection needs a rate above 4 Hz and current activity above 0.4; otherwise the oldest
        // history entry is dropped.
        if (vibratoFrequency > MinVibratoFrequency && currentActivity > MinActivity)
        {
            frequencyHistory.Add(vibratoFrequency);
            float depth = magnitudes[peakBin] * GetAmplitudeNormalization(activity);
            depthHistory.Add(depth);
        }
        else
        {
            frequencyHistory.RemoveAt(0);
            depthHistory.RemoveAt(0);
        }
    }

    private int FindFirstPeakInRange(int[] peaks, float minHz, float maxHz, float hzPerBin)
    {
        int result = 0;
        for (int i = 0; i < peaks.Length; i++)
        {
            float hz = peaks[i] * hzPerBin;
            if (hz >= minHz && hz <= maxHz)
            {
                result = peaks[i];
                break;
            }
        }
        return result;
    }
    #endregion Analysis

    /// <summary>
    /// Fixed-capacity window with the oldest value at index 0; adding to a full buffer shifts
    /// everything left by one and writes at the end.
    /// </summary>
    private class RollingBuffer
    {
        private float[] values;
        private float[] copy;

        public RollingBuffer(int capacity)
        {
            values = new float[capacity];
            copy = new float[capacity];
            Count = 0;
        }

        public int Count { get; private set; }

        private bool IsFull()
        {
            return Count == values.Length;
        }

        public float[] GetCopy()
        {
            Array.Copy(values, copy, values.Length);
            return copy;
        }

        public float Average(int? lastCount = null)
        {
            // Averages the newest lastCount values, or all of them when lastCount is absent or
            // larger; Count 3 with lastCount 5 averages 3.
            int count = !lastCount.HasValue || lastCount.Value > Count ? Count : lastCount.Value;
            int start = Count - count;
            ArraySlice slice = new ArraySlice(values, start, count);
            return VectorAPI.SumOfElements(slice) / count;
        }

        public void Add(float value)
        {
            int index;
            if (IsFull())
            {
                for (int i = 0; i < Count - 1; i++)
                {
                    values[i] = values[i + 1];
                }
                index = Count - 1;
            }
            else
            {
                index = Count;
                Count++;
            }
            values[index] = value;
        }

        public void RemoveAt(int index)
        {
            if (Count == 0)
            {
                return;
            }

            for (int i = index; i < Count - 1; i++)
            {
                values[i] = values[i + 1];
            }
            values[Count - 1] = 0f;
            Count--;
        }
    }
}
