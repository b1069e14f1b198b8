/*
 * Wraps a native round-trip latency estimator. The constructor creates the native object with
 * fixed search limits, reliability threshold, half-life and configuration, and NativeDispose
 * destroys it. Callers feed microphone and playback spectrogram slices through the two Update
 * methods, then call UpdateRoundTripLatencyEstimate. That method returns the estimate, its
 * relevance and a reject reason converted from the native outputs. LatencyEstimationDiagnostics
 * formats accumulated outcome counts and errors as percentages.
 */
using System;
using UnityEngine;

namespace Drasaren.WelEvaluator
{
// A wrapper around DSP layer LatencyEstimator (DSP/LatencyEstimator.h)
public class LatencyEstimator : NativeWrapper
{
    #region Unsafe DLL Interface

    /// <summary>
    /// Every function after Init takes the handle that Init returns.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern UIntPtr LatencyEstimator_Init(
        float fsInt,
        float minSumGT,
        float maxSumGT,
        float thresholdReliability,
        float estimateHalfLifeSeconds,
        float[] configuration,
        UIntPtr lengthConfiguration,
        UIntPtr verbosity);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern void LatencyEstimator_Destroy(UIntPtr handle);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern float LatencyEstimator_GetEstimateLeakFactor(UIntPtr handle);
    
    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern void LatencyEstimator_ResetAudioBuffers(UIntPtr handle);
    
    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern void LatencyEstimator_UpdateSpectrogramOfMic(
        UIntPtr handle,
        float[] spectrum,
        UIntPtr spectrumOffset,
        UIntPtr spectrumSize);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern void LatencyEstimator_UpdateSpectrogramOfPlayback(
        UIntPtr handle,
        float[] spectrum,
        UIntPtr spectrumOffset,
        UIntPtr spectrumSize);

    [System.Runtime.InteropServices.DllImport("PrivarenDSP")]
    private static extern void LatencyEstimator_UpdateRoundTripLatency(
        UIntPtr handle,
        ref float tau,
        ref float relevance,
        ref int rejectReason,
        float ticSeconds,
        float tocSeconds,
        float speedRatio);
    #endregion

    #region Static 
    /**
     * \brief how many seconds should it take for an estimate contribution to
     * half itself.
     */
    public const float estimateHalfLifeSeconds = 2.0f;

    /// <summary>
    /// Passed to the native Init call along with its element count. Because the array is static and
    /// mutable, changes take effect only for estimators constructed afterwards.
    /// </summary>
    public static float[] configuration = { 
        10.0f,
        1.0f,
        0.25f,
        0.25f,
        1.0f,
        5.0f
    };

    public static readonly TimeSpan estimateCorrectnessToleranceSec =
        TimeSpan.FromMilliseconds(15.0f);

    /// <summary>
    /// Filled once in the constructor from the native object, which replaces the initializer value.
    /// </summary>
    public readonly float estimateLeakFactor = 0.0f;

    public const float reliabilityThreshold = 0.15f;

    public static TimeSpan groundTruthRoundTripLatency { get; }

    /**
     * \brief minimum round trip latency candidate we are willing to consider.
     */
    public const float minRoundTripLatencySec = 0.03f;
    /**
     * \brief maximum round trip latency candidate we are willing to consider.
     */
    public const float maxRoundTripLatencySec = 0.9f;
    #endregion

    private LatencyEstimationDiagnostics diagnostics;

    #region DSP controlling functions, these should be the same order as in DSP/LatencyEstimator.h
    /// <summary>
    /// The argument is forwarded as Init's first parameter. The search range, reliability threshold
    /// and half-life come from the constants above, verbosity is zero, and no GC handles are handed
    /// to the base wrapper.
    /// </summary>
    public LatencyEstimator(float timeOffsetMicAhead)
        : base(LatencyEstimator_Init(
            timeOffsetMicAhead,
            minRoundTripLatencySec,
            maxRoundTripLatencySec,
            reliabilityThreshold,
            estimateHalfLifeSeconds,
            configuration,
            ToSizeT(configuration.Length),
            UIntPtr.Zero),
            new System.Runtime.InteropServices.GCHandle[0])
    {
        // Read after the base constructor has received the native handle, which this query needs.
        estimateLeakFactor = GetEstimateLeakFactor();
    }

    /// <summary>
    /// Releases the native estimator created in the constructor.
    /// </summary>
    protected override void NativeDispose()
    {
        LatencyEstimator_Destroy(NativeHandle);
    }

    public float GetEstimateLeakFactor()
    {
        return LatencyEstimator_GetEstimateLeakFactor(NativeHandle);
    }

    public void ResetAudioBuffers()
    {
        LatencyEstimator_ResetAudioBuffers(NativeHandle);
    }

    /**
     * \brief equilizes levels and caches one microphone input spectrogram.
     * 
     * \param smoothedNormalizedSpectrogramOfMic. normalized such that the
     * levels integrate to one.
     */
    public void UpdateSpectrogramOfMic(
        ArraySlice smoothedNormalizedSpectrogramOfMic)
    {
        EvaluationProfiler.BeginSample("LatencyEstimator::UpdateSpectrogramOfMic");
        // Passes the whole backing array plus an offset and a count, so the native side reads only
        // the slice's range.
        LatencyEstimator_UpdateSpectrogramOfMic(
            NativeHandle,
            smoothedNormalizedSpectrogramOfMic.Data,
            ToSizeT(smoothedNormalizedSpectrogramOfMic.Offset),
            ToSizeT(smoothedNormalizedSpectrogramOfMic.Count));
        EvaluationProfiler.EndSample();
    }

    /**
     * \brief equilizes levels and caches one playback spectrogram. 
     * 
     * \param smoothedNormalizedSpectrogramOfPlayback. normalized such that the
     * levels integrate to one.
     */
    public void UpdateSpectrogramOfPlayback(
        ArraySlice smoothedNormalizedSpectrogramOfPlayback)
    {
        EvaluationProfiler.BeginSample("LatencyEstimator::UpdateSpectrogramOfPlayback");
        LatencyEstimator_UpdateSpectrogramOfPlayback(
            NativeHandle,
            smoothedNormalizedSpectrogramOfPlayback.Data,
            ToSizeT(smoothedNormalizedSpectrogramOfPlayback.Offset),
            ToSizeT(smoothedNormalizedSpectrogramOfPlayback.Count));
        EvaluationProfiler.EndSample();
    }

    /**
     * \brief based on the microphone and playback spectral buffers and a
     * heuristic, updates the estimate of the current round trip latency.
     * 
     * \param speedRatio Playback speed ratio, where 1.0f is play back speed
     * (default, 100%), and 0.5f is half speed (50%).
     */
    public void UpdateRoundTripLatencyEstimate(
        out TimeSpan tau,
        out float relevance,
        out LatencyEstimateRejectReason rejectReason,
        TimeSpan ticSeconds,
        TimeSpan tocSeconds,
        float speedRatio)
    {
        EvaluationProfiler.BeginSample("LatencyEstimator::UpdateRoundTripLatencyEstimate");

        // Outputs are zeroed first because out parameters must be assigned and the native call
        // takes them by ref.
        tau = TimeSpan.Zero;
        relevance = 0.0f;
        int rejectReasonAsInt = 0;

        float dspTau = 0.0f;

        // Tic and toc are converted to float seconds for the native call, and the estimate comes
        // back in dspTau as seconds.
        LatencyEstimator_UpdateRoundTripLatency(
            NativeHandle, ref dspTau, ref relevance, 
            ref rejectReasonAsInt, ticSeconds.ToSeconds(), 
            tocSeconds.ToSeconds(), speedRatio);

        tau = dspTau.SecondsToTimeSpan();
        // The native int passes through a byte cast before the enum conversion, so only the low
        // eight bits are kept. For example, 3 becomes Outlier.
        rejectReason = (LatencyEstimateRejectReason)(byte)rejectReasonAsInt;

        EvaluationProfiler.EndSample();
    }
    #endregion

}

/// <summary>
/// Accumulates latency-estimate outcomes. The two count arrays must be non-null before ToString,
/// which iterates them.
/// </summary>
public class LatencyEstimationDiagnostics
{
    public int correctCount;
    public int inCorrectCount;
    public int unReliableCount;
    public float sumError;
    public float sumSquaredError;
    public int[] errorHistogram;
    private static float[] errorLimits;
    public int[] rejectReasonCounts;
    public int count;

    public override string ToString()
    {
        // Adding a tiny epsilon keeps every ratio finite when count is zero. All the percentages
        // and averages below divide by this value.
        var divisor = (float) count + MathConstants.sqrtEpsilon;
        var dynamicTimeStr = "G2";
        // Example: 150 correct out of 200 gives 75. This value is formatted with three significant
        // digits, while the other values use two.
        var ret = "Corr: " + (100.0f * (float) correctCount / divisor).ToString("G3");
        ret +=   ", inCorr: " + (100.0f * (float) inCorrectCount / divisor).ToString(dynamicTimeStr);
        ret +=   ", unRel: " + (100.0f * (float) unReliableCount / divisor).ToString(dynamicTimeStr);

        // Bias and MSE are the error sums divided by the total count, not by the incorrect count.
        ret +=   " (inCorr bias " + (sumError / divisor).ToString(dynamicTimeStr);
        ret +=   ", MSE " + (sumSquaredError / divisor).ToString(dynamicTimeStr);
        ret +=   "), rej.reasons: ";
        for(int i=0; i<rejectReasonCounts.Length; ++i)
        {
            // Each reject reason is shown as a percentage of the total count, in index order.
            ret += (100.0f * (float)rejectReasonCounts[i] / divisor).ToString(dynamicTimeStr) + ", ";
        }

        ret +=   ", err.hgram: ";
        for(int i=0; i<errorHistogram.Length; ++i)
        {
            // Histogram bins are printed as raw counts, not percentages.
            ret += errorHistogram[i] + ", ";
        }
        return ret;
    }
}
}
