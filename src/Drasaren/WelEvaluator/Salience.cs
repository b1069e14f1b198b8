using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// Level analysis of one microphone frame: the frame's loudness (RMS) and its energy in critical
    /// bands, log-compressed. AnalyseFrame takes a frame; the getters read its results.
    /// </summary>
    public class Salience
    {
        public readonly float sampleRate;
        public readonly int frameSize;

        private float loudness;
        private float[] bandLevels = new float[0];

        public Salience(float sampleRate, int frameSize)
        {
            this.sampleRate = sampleRate;
            this.frameSize = frameSize;
        }

        /// <summary>Bins of the frame's magnitude spectrum.</summary>
        public int SpectrumBinSize => frameSize / 2 + 1;

        /// <summary>
        /// Measures a frame: its RMS, and the log-compressed energy of bandCount bands of equal
        /// width on a logarithmic frequency axis from 50 Hz to half the sample rate (a plain DFT).
        /// </summary>
        public void AnalyseFrame(float[] frame, int bandCount)
        {
            double sumSquares = 0;
            for (int i = 0; i < frame.Length; i++)
                sumSquares += frame[i] * frame[i];
            loudness = frame.Length > 0 ? (float)Math.Sqrt(sumSquares / frame.Length) : 0f;

            if (bandLevels.Length != bandCount)
                bandLevels = new float[bandCount];
            Array.Clear(bandLevels, 0, bandCount);
            int bins = frame.Length / 2 + 1;
            double lowHz = 50.0, highHz = sampleRate / 2.0;
            for (int k = 1; k < bins; k++)
            {
                double hz = k * sampleRate / frame.Length;
                if (hz < lowHz)
                    continue;
                double re = 0, im = 0;
                for (int n = 0; n < frame.Length; n++)
                {
                    double angle = 2 * Math.PI * k * n / frame.Length;
                    re += frame[n] * Math.Cos(angle);
                    im -= frame[n] * Math.Sin(angle);
                }
                int band = (int)(bandCount * Math.Log(hz / lowHz) / Math.Log(highHz / lowHz));
                if (band >= bandCount)
                    band = bandCount - 1;
                bandLevels[band] += (float)((re * re + im * im) / frame.Length);
            }
            for (int b = 0; b < bandCount; b++)
                bandLevels[b] = (float)Math.Log10(1.0 + 1000.0 * bandLevels[b]);
        }

        private float[] spectrumBuffer;
        private Drasaren.FFT.FFTHandle fft;

        /// <summary>
        /// The salience of each candidate pitch in frequencies (Hz): the sum of the frame's magnitude
        /// spectrum (Hann window) at the candidate's first eight harmonics, the h-th weighted 1/h.
        /// Candidates below index minSalienceBin are left at 0 (-1 takes them all); normalize scales
        /// the largest value to 1. The frame holds frameSize samples.
        /// </summary>
        public void CalculateSalience(float[] salience, float[] frame, float[] frequencies, int minSalienceBin, bool normalize)
        {
            if (fft == null)
            {
                fft = Drasaren.FFT.FFTHandle.GetInstance(frameSize);
                spectrumBuffer = new float[frameSize];
            }
            for (int n = 0; n < frameSize; n++)
                spectrumBuffer[n] = frame[n] * (0.5f - 0.5f * (float)Math.Cos(2 * Math.PI * n / frameSize));
            // Packed result: [0] DC, [1] Nyquist, then (re, im) of bins 1 .. frameSize/2 - 1.
            fft.RealFFT(spectrumBuffer);

            float binHz = sampleRate / frameSize;
            float largest = 0f;
            for (int i = 0; i < frequencies.Length && i < salience.Length; i++)
            {
                salience[i] = 0f;
                if (i < minSalienceBin)
                    continue;
                for (int h = 1; h <= 8; h++)
                {
                    float bin = h * frequencies[i] / binHz;
                    int low = (int)bin;
                    if (low + 1 >= frameSize / 2)
                        break;
                    salience[i] += Math.Max(Magnitude(low), Magnitude(low + 1)) / h;
                }
                largest = Math.Max(largest, salience[i]);
            }
            if (normalize && largest > 0f)
                for (int i = 0; i < frequencies.Length && i < salience.Length; i++)
                    salience[i] /= largest;
        }

        private float Magnitude(int bin)
        {
            if (bin <= 0)
                return Math.Abs(spectrumBuffer[0]);
            float re = spectrumBuffer[2 * bin], im = spectrumBuffer[2 * bin + 1];
            return (float)Math.Sqrt(re * re + im * im);
        }

        /// <summary>
        /// The magnitude spectrum (SpectrumBinSize bins) of a playback frame, into spectrum: of the
        /// left channel, or of the mean of both when a right channel is given.
        /// </summary>
        public void CalculateSpectrumForPlayFrame(ArraySlice left, ArraySlice right, float[] spectrum)
        {
            int length = left.Count;
            int bins = Math.Min(spectrum.Length, length / 2 + 1);
            for (int k = 0; k < bins; k++)
            {
                double re = 0, im = 0;
                for (int n = 0; n < length; n++)
                {
                    double sample = left.Data[left.Offset + n];
                    if (right.Count > n)
                        sample = 0.5 * (sample + right.Data[right.Offset + n]);
                    double angle = 2 * Math.PI * k * n / length;
                    re += sample * Math.Cos(angle);
                    im -= sample * Math.Sin(angle);
                }
                spectrum[k] = (float)Math.Sqrt(re * re + im * im);
            }
        }

        public float getLoudnessEstimate()
        {
            return loudness;
        }

        public void getCriticalBandCompressedLevels(ref float[] levels)
        {
            if (levels == null || levels.Length != bandLevels.Length)
                levels = new float[bandLevels.Length];
            Array.Copy(bandLevels, levels, bandLevels.Length);
        }
    }
}
