/*
 * Generates an exponential sine sweep and an inverse filter for it; convolving a recording of the
 * sweep with inverseSignal in GetImpulseResponseFromRecordedSignal gives the system's impulse
 * response. The constructor stores the parameters, builds the sweep, derives the inverse from the
 * still unfaded sweep, and only then fades both arrays. Because of that order, the inverse is
 * computed from the raw sweep rather than the faded one. Base64EncodeImpulseResponse packs a
 * window of the response into Base64 text at 16-bit resolution.
 */
using System;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;

public class SineSweep
{
    private float _fadeInSec;
    private float _fadeOutSec;
    /// <summary>
    /// Created for the signal length and reused while that length stays the same.
    /// </summary>
    private FFTHandle FFTObject;
    /// <summary>
    /// Holds the forward FFT of the sweep, whose squared magnitudes the inverse spectrum is divided
    /// by.
    /// </summary>
    private float[] fftOrigComplex;

    public SineSweep(float sampleRate, int signalLengthPower, float startFreqHz, float endFreqHz, float fadeInSec = 0.05f, float fadeOutSec = 0.05f, float frequencyMarginProportion = 0.95f)
    {
        // These properties must be set before createSignal and createInverseSignal, which read
        // them.
        this.sampleRate = sampleRate;
        this.startFreqHz = startFreqHz;
        this.endFreqHz = endFreqHz;
        this.fadeInSec = fadeInSec;
        this.fadeOutSec = fadeOutSec;
        this.frequencyMarginProportion = frequencyMarginProportion;
        createSignal(signalLengthPower);
        createInverseSignal(frequencyMarginProportion);
        
        FadeInAndOut(signal, sampleRate, fadeInSec, fadeOutSec);
        FadeInAndOut(inverseSignal, sampleRate, fadeInSec, fadeOutSec);
    }

    public int SignalLength
    {
        get
        {
            return signal.Length;
        }
    }

    public float[] signal               { get; private set; }
    public float[] inverseSignal        { get; private set; }
    public float startFreqHz            { get; private set; }
    public float endFreqHz              { get; private set; }
    public float sampleRate             { get; private set; }
    private float fadeInSec
    {
        set
        {
            _fadeInSec = value;
        }
    }
    private float fadeOutSec
    {
        set
        {
            _fadeOutSec = value;
        }
    }

    public float frequencyMarginProportion { get; private set; }
    
    public float[] GetImpulseResponseFromRecordedSignal(ArraySlice recordedSignal)
    {
        return VectorAPI.FDConvolution(recordedSignal, inverseSignal);
    }
    
    /// <summary>
    /// Copies delay samples starting at SignalLength into a new array, encodes them with 16-bit
    /// resolution and returns the bytes as Base64; scalingFactor comes from the encoder.
    /// </summary>
    public string Base64EncodeImpulseResponse(float[] impulseResponse, int delay, out float scalingFactor)
    {
        var fullImpulseResponse = new ArraySlice(impulseResponse, SignalLength, delay);
        var floatArray = new float[fullImpulseResponse.Count];
        fullImpulseResponse.CopyTo(floatArray);

        byte[] encodedArray;
        FloatArrayEncoder.EncodeFloatArrayWith16BitResolution(out encodedArray, out scalingFactor, floatArray, floatArray.Length);
        return Convert.ToBase64String(encodedArray);
    }

    private void createSignal(int signalLengthPower)
    {
        // signalLengthPower 15 gives 32768 samples, about 0.68 s at 48000 Hz.
        int N = (int) Math.Pow(2, signalLengthPower);  // Number of samples
        if (signal == null || signal.Length != N)
            signal = new float[N];

        var omega1 = 2 * (float)Math.PI * startFreqHz;
        var omega2 = 2 * (float)Math.PI * endFreqHz;
        // TbyLn holds the sweep duration T in seconds; the division by ln(ω2/ω1) happens inside
        // the loop.
        var TbyLn  = N / sampleRate;
        
        for (int i = 0; i < signal.Length; i++)
        {
            float x = i / sampleRate;
            float lnomegaratio = (float) Math.Log(omega2/omega1);
            // Exponential sweep sin(ω1·T/L·(e^(tL/T)−1)) with L = ln(ω2/ω1). The instantaneous
            // frequency rises from startFreqHz at t = 0 to endFreqHz at t = T, and the 0.9 factor
            // keeps the peak below full scale.
            signal[i] = 0.9f * (float) Math.Sin(TbyLn * omega1 / lnomegaratio * (Math.Exp(x / TbyLn * lnomegaratio) - 1));
        }   
    }
    
    /// <summary>
    /// Fade lengths longer than the array are clamped to the whole array. The rising half of a
    /// Hanning window scales the first round(fadeInSec·sampleRate) samples, and the falling half
    /// scales the last round(fadeOutSec·sampleRate); 0.05 s at 48000 Hz is 2400 samples at each
    /// end.
    /// </summary>
    public static void FadeInAndOut(float[] array, float sampleRate, float fadeInSec, float fadeOutSec)
    {
        if (fadeInSec * sampleRate > array.Length)
            fadeInSec = array.Length / sampleRate;
        
        if (fadeOutSec * sampleRate > array.Length)
            fadeOutSec = array.Length / sampleRate;
        
        float[] window = null;
        
        WindowFunction.Initialize(ref window, WindowFunctionType.Hanning, (int) Math.Round(fadeInSec * sampleRate), WindowFunctionSegment.FirstHalf);
        VectorAPI.ElementWiseMultiply(window, array.Slice(0, window.Length));
        
        WindowFunction.Initialize(ref window, WindowFunctionType.Hanning, (int) Math.Round(fadeOutSec * sampleRate), WindowFunctionSegment.LatterHalf);
        
        int fadeOutStart = array.Length - window.Length;
        for (int i = 0; i < window.Length; i++)
        {
            array[fadeOutStart + i] *= window[i];
        }
    }
    
    /// <summary>
    /// Builds the inverse filter in the frequency domain. The spectrum of the time-reversed sweep
    /// is band-limited, divided bin by bin by the sweep's squared magnitude, transformed back and
    /// scaled by 1/N. With no signal, the inverse is left null.
    /// </summary>
    private void createInverseSignal(float fMarginProportion)
    {
        if (signal == null || signal.Length < 1)
        {
            inverseSignal = null;
            return;
        }
        
        if (inverseSignal == null || inverseSignal.Length != signal.Length)
        {
            inverseSignal = new float[signal.Length];
            fftOrigComplex = new float[signal.Length];
            FFTObject = FFTHandle.GetInstance(signal.Length);
        }

        Array.Copy(signal, fftOrigComplex, signal.Length);
        FFTObject.RealFFT(fftOrigComplex);
        
        Array.Copy(signal, inverseSignal, signal.Length);
        Array.Reverse(inverseSignal);
        FFTObject.RealFFT(inverseSignal);
        
        // The band edges are tapered over a margin; with the defaults that is 20 Hz to about 21.05
        // Hz at the bottom and 19000 Hz to 20000 Hz at the top.
        float freqLow = startFreqHz / fMarginProportion;
        float freqHigh = endFreqHz * fMarginProportion;
        filterFrequencies(inverseSignal, startFreqHz, freqLow);
        filterFrequenciesTwo(inverseSignal, freqHigh, endFreqHz);
        
        // Spectra are stored as interleaved real and imaginary pairs, so bin i sits at 2i and
        // 2i+1, and there are Length/2 bins.
        var nBinsToCheck = inverseSignal.Length / 2;
        for (int i = 0; i < nBinsToCheck; i++) {
            int real = 2 * i;
            int im = real + 1;
            float magSq = fftOrigComplex[real] * fftOrigComplex[real] + fftOrigComplex[im] * fftOrigComplex[im];
            // sqrtEpsilon prevents a division by zero in bins with near-zero magnitude.
            inverseSignal[real] /= magSq + MathConstants.sqrtEpsilon;
            inverseSignal[im] /= magSq + MathConstants.sqrtEpsilon;
        }
        
        FFTObject.InverseRealFFT(inverseSignal);
        
        float fftScale = 1f / inverseSignal.Length;
        VectorAPI.MultiplyVectorByScalar(inverseSignal, fftScale);
    }
    
    /// <summary>
    /// Zeroes every bin below startFreq and ramps the bins from startFreq up to endFreq with a
    /// rising Hann half. The bin index is frequency / sampleRate · array length, so 21.05 Hz at
    /// 48000 Hz over 32768 values gives bin 14.
    /// </summary>
    private void filterFrequencies(float[] spectrumValue, float startFreq, float endFreq)
    {
        var startIndex = (int) Math.Round(startFreq / sampleRate * spectrumValue.Length);
        var endIndex = (int) Math.Round(endFreq / sampleRate * spectrumValue.Length);
        
        Array.Clear(spectrumValue, 0, 2 * startIndex);

        float[] windowValues = null;

        WindowFunction.Initialize(ref windowValues, WindowFunctionType.Hann, endIndex - startIndex + 1, WindowFunctionSegment.FirstHalf);
        
        for (int i = startIndex; i <= endIndex; i++) {
            int real = 2 * i;
            int im = real + 1;
            spectrumValue[real] *= windowValues[i - startIndex];
            spectrumValue[im] *= windowValues[i - startIndex];
        }
    }
    
    /// <summary>
    /// The top-edge counterpart of filterFrequencies: zeroes the bins from endFreq's bin to the
    /// last bin, and ramps the bins from startFreq to endFreq down with a falling Hann half. For
    /// 19000 and 20000 Hz at 48000 Hz over 32768 values, the ramp spans bins 12971 to 13653.
    /// </summary>
    private void filterFrequenciesTwo(float[] spectrumValue, float startFreq, float endFreq) {
        
        var startIndex = (int) Math.Round(startFreq / sampleRate * spectrumValue.Length);
        var endIndex = (int) Math.Round(endFreq / sampleRate * spectrumValue.Length);
        int spectrumLength = spectrumValue.Length / 2;
        
        Array.Clear(spectrumValue, 2 * endIndex, 2 * (spectrumLength - endIndex));

        float[] windowValues = null;

        WindowFunction.Initialize(ref windowValues, WindowFunctionType.Hann, endIndex - startIndex + 1, WindowFunctionSegment.LatterHalf);

        for (int i = startIndex; i <= endIndex; i++) {
            int real = 2 * i;
            int im = real + 1;
            spectrumValue[real] *= windowValues[i - startIndex];
            spectrumValue[im] *= windowValues[i - startIndex];
        }
    }
}
