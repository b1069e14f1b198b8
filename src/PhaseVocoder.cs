/*
 * Resynthesizes audio frame by frame in the short-time Fourier domain, optionally transposing by
 * an integer factor. Process windows and analyzes an input frame into interleaved magnitude/phase
 * pairs. Synthesize then advances per-bin output phases using the phase change from the previous
 * frame. An inverse FFT returns the frame to the time domain, and the result goes to a
 * ContinuousResampler built with the same window and hop. Only bins from startBin to endBin are
 * kept. spectrum, previousSpectrum and synthesisPhase carry state between calls, and Reset clears
 * them.
 */
using System;
using System.Diagnostics;
using Drasaren.FFT;
using Drasaren.VectorToolsAPI;

internal class PhaseVocoder
{
	private readonly int windowSize;

	private readonly int hopSize;

	private readonly int binCount;

	private readonly float[] window;

	private readonly float[] binPhaseAdvance;

	private readonly FFTHandle fft;

	private ContinuousResampler output;

	private readonly float[] spectrum;

	private readonly float[] previousSpectrum;

	private readonly float[] synthesisBuffer;

	private readonly float[] synthesisPhase;

	private NoiseFilter phaseProcessor;

	public int HopSize => hopSize;

	public IReadableBuffer Output => output;

	public PhaseVocoder(double sampleRate, int windowSize, int hopSize, int outputCapacity, bool usePhaseProcessor)
	{
		this.windowSize = windowSize;
		this.hopSize = hopSize;
		binCount = windowSize / 2;
		window = new float[windowSize];
		binPhaseAdvance = new float[binCount];
		fft = FFTHandle.GetInstance(windowSize);
		output = new ContinuousResampler(outputCapacity, window, hopSize);
		spectrum = new float[windowSize];
		previousSpectrum = new float[windowSize];
		synthesisBuffer = new float[windowSize];
		synthesisPhase = new float[binCount];
		// Square-root Hann window scaled so that scale squared is 2·hop/windowSize, e.g. 0.5 for
		// window 1024 and hop 256.
		double scale = Math.Sqrt((double)(2 * hopSize) / (double)windowSize);
		for (int i = 0; i < windowSize; i++)
		{
			window[i] = (float)(scale * Math.Sqrt(0.5 - 0.5 * Math.Cos(Math.PI * 2.0 * (double)i / (double)(windowSize - 1))));
		}
		for (int j = 0; j < binCount; j++)
		{
			// Expected phase advance of bin j over one hop, 2π·j·hop/windowSize; for bin 1, hop
			// 256 and window 1024 this gives π/2.
			binPhaseAdvance[j] = (float)((double)(2 * hopSize * j) * Math.PI / (double)windowSize);
		}
		if (usePhaseProcessor)
		{
			phaseProcessor = new NoiseFilter(binCount, hopSize, sampleRate);
		}
	}

	public void Process(ArraySlice input, int transposition, int startBin, int endBin)
	{
		int count = endBin - startBin;
		// A negative transposition skips analysis, so the spectrum from the last analyzed frame is
		// resynthesized again.
		if (transposition >= 0)
		{
			Analyze(input, startBin, count);
		}
		Synthesize(synthesisBuffer, transposition, startBin, endBin);
		VectorAPI.PolarToCartesian(synthesisBuffer, startBin, count);
		spectrum[0] = (spectrum[1] = 0f);
		fft.InverseRealFFT(synthesisBuffer);
		SwapHalves(synthesisBuffer);
		output.ProcessFrame(synthesisBuffer);
	}

	public void Reset()
	{
		output.Reset();
		Array.Clear(previousSpectrum, 0, previousSpectrum.Length);
		Array.Clear(spectrum, 0, spectrum.Length);
		Array.Clear(synthesisPhase, 0, synthesisPhase.Length);
		if (phaseProcessor != null)
		{
			phaseProcessor.Reset();
		}
	}

	private void Analyze(ArraySlice input, int startBin, int count)
	{
		// Saves the current band's magnitude/phase pairs as the previous frame before they are
		// overwritten; bin k occupies indices 2k and 2k+1.
		Array.Copy(spectrum, 2 * startBin, previousSpectrum, 2 * startBin, 2 * count);
		Array.Copy(input.Data, input.Offset, spectrum, 0, windowSize);
		VectorAPI.ElementWiseMultiply(window, spectrum);
		// Rotating the frame by half puts the window's centre at index zero before the FFT, so
		// phases are measured relative to the frame centre.
		SwapHalves(spectrum);
		fft.RealFFT(spectrum);
		spectrum[0] = (spectrum[1] = 0f);
		VectorAPI.CartesianToPolar(spectrum, startBin, count);
		if (phaseProcessor != null)
		{
			phaseProcessor.Update(spectrum, startBin, count, binCount);
		}
	}

	private void SwapHalves(float[] buffer)
	{
		int half = buffer.Length / 2;
		for (int i = 0; i < half; i++)
		{
			float temp = buffer[i];
			buffer[i] = buffer[i + half];
			buffer[i + half] = temp;
		}
	}

	private void Synthesize(float[] target, int transposition, int startBin, int endBin)
	{
		// A transposition t scales the expected phase advance by t+1; for example, t=1 doubles it.
		float factor = ((transposition > 0) ? ((float)(transposition + 1)) : 1f);
		float inverseFactor = 1f / factor;
		float phaseOffset = 3144.7341f;
		int bin = startBin;
		int magnitudeIndex = startBin * 2;
		int phaseIndex = magnitudeIndex + 1;
		while (bin < endBin)
		{
			float phaseDelta;
			if (transposition > 0)
			{
				float expected = factor * binPhaseAdvance[bin];
				float deviation = spectrum[phaseIndex] - previousSpectrum[phaseIndex] - expected;
				// The deviation from the scaled expected advance is wrapped into a 2π range, and
				// the total is then divided back by the factor.
				phaseDelta = expected + (deviation + phaseOffset) % ((float)Math.PI * 2f) - (float)Math.PI;
				phaseDelta *= inverseFactor;
			}
			else
			{
				phaseDelta = spectrum[phaseIndex] - previousSpectrum[phaseIndex];
			}
			float phase = synthesisPhase[bin] + phaseDelta;
			// Wraps the accumulated phase back into about [-π, π) so it does not grow without
			// bound over many frames.
			synthesisPhase[bin] = (phase + (float)Math.PI) % ((float)Math.PI * 2f) - (float)Math.PI;
			target[magnitudeIndex] = spectrum[magnitudeIndex];
			target[phaseIndex] = synthesisPhase[bin];
			bin++;
			magnitudeIndex += 2;
			phaseIndex += 2;
		}
		if (phaseProcessor != null && transposition >= 0)
		{
			phaseProcessor.ProcessTransients(spectrum, target, synthesisPhase, startBin, endBin);
		}
		// Zeroes every pair outside the band so only the selected bins reach the inverse FFT.
		Array.Clear(target, 0, 2 * startBin);
		Array.Clear(target, 2 * endBin, windowSize - 2 * endBin);
	}
}
