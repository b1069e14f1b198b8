/*
 * Per-bin spectral tracking. The constructor fixes, for each bin, a coefficient for smoothing
 * across bins plus a slow and a fast time constant. Update smooths the frame's magnitudes across
 * bins and feeds them into slow and fast running averages. ProcessTransients then looks for bins
 * whose fast average exceeds the slow one by 10% and, when enough do, copies their odd-slot values
 * into the output arrays.
 */
using Drasaren.VectorToolsAPI;

class NoiseFilter
{
    private readonly float[] attackCoefficients;
    private readonly float[] slowSmoothing;
    private readonly float[] fastSmoothing;
    private readonly float[] fastAverage;
    private readonly float[] slowAverage;
    public readonly float[] smoothedMagnitudeBuffer;

    public NoiseFilter(int fftBins, int processingFrameStride, double sampleRate)
    {
        smoothedMagnitudeBuffer = new float[fftBins];
        attackCoefficients = new float[fftBins];
        slowSmoothing = new float[fftBins];
        fastSmoothing = new float[fftBins];
        fastAverage = new float[fftBins];
        slowAverage = new float[fftBins];

        double fftSlideTime = processingFrameStride/sampleRate;
        // At 48 kHz with 512 bins this gives 46.875 Hz per bin, and maxFreqN is 512/24000 bins per
        // Hz.
        double maxFreq = 0.5*sampleRate/fftBins;
        double maxFreqN = fftBins/(0.5*sampleRate);

        for (int i = 0; i < fftBins; ++i)
        {
            double f = i*maxFreq;
            const double L = 25;
            // A bandwidth in Hz that is 100 at bin 0 and widens with frequency. It is converted to
            // bins, and the attack halves every period/2 bins: 100 Hz is about 2.13 bins, giving
            // 0.5^0.9375 ≈ 0.52.
            double eRB = L + 75*System.Math.Pow(1.0 + 1.4*System.Math.Pow(10, -6)*f*f, 0.69);
            double period = eRB*maxFreqN;
            attackCoefficients[i] = (float) System.Math.Pow(0.5, 2.0/period);
        }
        
        // Starts at 1 because bin 0 has frequency 0, where 1/freq is infinite; bin 0 copies bin 1
        // afterwards.
        for (int i = 1; i < fftBins; ++i)
        {
            double freq = i*maxFreq;
            double nyquistPeriod = 1.0/freq;
            double minDetectablePeriod = System.Math.Max(nyquistPeriod, 0.01); // 0.01 = 10 ms is around the beginning of pitch territory
            double nyquistPeriodSr = fftSlideTime/minDetectablePeriod;
            // Each frame multiplies the average by this value, so its half-life is 12 periods of
            // the bin's frequency, floored at 10 ms; the fast one uses 3 periods.
            slowSmoothing[i] = (float) System.Math.Pow(0.5/*halflife*/, nyquistPeriodSr/12/*smoothing period*/);
            fastSmoothing[i] = (float) System.Math.Pow(0.5/*halflife*/, nyquistPeriodSr/3/*smoothing period*/);
        }

        slowSmoothing[0] = slowSmoothing[1];
        fastSmoothing[0] = fastSmoothing[1];
    }

    public void Reset()
    {
        System.Array.Clear(slowAverage, 0, slowAverage.Length);
        System.Array.Clear(fastAverage, 0, fastAverage.Length);
    }

    public void Update(float[] inputComplex, int firstSample, int endSample, int fftBins)
    {
        // Decaying and then adding forms avg = s*avg + (1 - s)*mag. Every bin decays, but only
        // firstSample to endSample receive new input.
        VectorAPI.ElementWiseMultiply((ArraySlice) slowSmoothing, (ArraySlice) slowAverage);
        VectorAPI.ElementWiseMultiply((ArraySlice) fastSmoothing, (ArraySlice) fastAverage);

        // Distinquish stationary and non-stationary noise
        SmoothMagnitudes(inputComplex, smoothedMagnitudeBuffer, 0, fftBins);
		for (int i = firstSample; i < endSample; ++i)
        {
            float mag = smoothedMagnitudeBuffer[i];
            slowAverage[i] += (1f - slowSmoothing[i])*mag;
            fastAverage[i] += (1f - fastSmoothing[i])*mag;
        }
    }

    public void ProcessTransients(float[] inputComplex, float[] inputFinalComplex, float[] inputFinal, int firstSample, int lastSample)
    {
		int count = 0;
        for (int i = firstSample; i < lastSample; ++i)
        {
			if (fastAverage[i] > 1.1f*slowAverage[i]){
				++count;
			}
        }
		
		if(count >= 6) 
		{
			for (int i = firstSample; i < lastSample; ++i)
			{
				if (fastAverage[i] > 1.1f*slowAverage[i])
				{
					// Adding the fast average into the slow one raises this bin's threshold, so
					// the same bin is less likely to trigger on the next frame.
					slowAverage[i] += fastAverage[i];
					inputFinal[i] = inputFinalComplex[i*2+1] = inputComplex[i*2+1];
				}
			}
		}
    }

    /// <summary>
    /// Reads magnitudes from the even slots of interleaved input and runs a one-pole filter up the
    /// bins and then back down, so the smoothing does not lean toward one end. The backward pass
    /// starts from the raw last magnitude.
    /// </summary>
    private void SmoothMagnitudes(float[] input, float[] output, int firstSample, int lastSample)
    {
        // Forward
        float finalMagnitude = output[firstSample] = input[firstSample * 2];
        for (int i = firstSample + 1; i < lastSample; ++i)
        {
            float mag = input[i * 2];
            float attack = attackCoefficients[i];
            
            float filtered = mag + attack*(finalMagnitude - mag);
            finalMagnitude = output[i] = filtered;
        }

        // Backward
        finalMagnitude = input[(lastSample - 1)*2];
        for (int i = lastSample - 1; i >= firstSample; --i)
        {
            float attacked = output[i];
            float attack = attackCoefficients[i];
            float filtered = attacked + attack*(finalMagnitude - attacked);
            finalMagnitude = output[i] = filtered;
        }
    }
}
