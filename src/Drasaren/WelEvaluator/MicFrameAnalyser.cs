using System;

namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// The microphone's side of the evaluation: cuts the input into the evaluator's hops and analyses
    /// each into a SalienceFrame for WelEvaluator.AddEvaluationFrame. A frame looks at the last
    /// WindowSize samples: the salience of each pitch bin of the evaluator (harmonic sum, Salience,
    /// in units of a sine's amplitude), each note's salience (the strongest bin within half a semitone
    /// of it) and its rise over half a window (since the frame RiseHops before), the strongest and
    /// mean salience, and the level of the hop. Nothing of the playback is heard here (no crosstalk),
    /// so the values after crosstalk are the raw ones.
    /// </summary>
    internal class MicFrameAnalyser
    {
        /// <summary>Samples a frame looks at: about 170 ms at 48 kHz, fine enough to tell the low strings' semitones apart.</summary>
        public const int WindowSize = 8192;

        /// <summary>Frames back that a rise is measured from: about half a window.</summary>
        public const int RiseHops = 9;

        /// <summary>The windowed spectrum's magnitude of a sine is its amplitude times this (Hann window, one side).</summary>
        private const float AmplitudeScale = 4f;

        private readonly WelEvaluator evaluator;
        private readonly Salience salience;
        private readonly float[] window = new float[WindowSize];
        private readonly float[] ordered = new float[WindowSize];
        private readonly SalienceFrame frame;
        private readonly float[] previousSals;
        /// <summary>The note saliences of the last RiseHops frames, the oldest at risePosition.</summary>
        private readonly float[][] earlierNoteSals = new float[RiseHops][];
        private int risePosition;
        private int written;
        private int hopFill;
        private double hopSquares;
        private bool restarted = true;

        public MicFrameAnalyser(WelEvaluator evaluator)
        {
            this.evaluator = evaluator;
            salience = new Salience(evaluator.sampleRate, WindowSize);
            frame = new SalienceFrame(WelEvaluator.NoteCount, WelEvaluator.NoteCount * WelEvaluator.BinsPerNote, WelEvaluator.CriticalBandCount);
            previousSals = new float[frame.sals.Length];
            for (int i = 0; i < RiseHops; i++)
                earlierNoteSals[i] = new float[frame.noteSals.Length];
        }

        /// <summary>
        /// How long before the end of its hop a frame stands: a note's rise is the largest when its
        /// onset is at the middle of the window less half the rise's span.
        /// </summary>
        public TimeSpan Delay
        {
            get { return TimeSpan.FromSeconds((WindowSize / 2.0 + RiseHops * evaluator.hopSize / 2.0) / evaluator.sampleRate); }
        }

        /// <summary>The input starts again (a new take): the next frame forgets what came before, as if silence had come before.</summary>
        public void Restart()
        {
            Array.Clear(window, 0, window.Length);
            written = 0;
            hopFill = 0;
            hopSquares = 0;
            restarted = true;
            foreach (float[] notes in earlierNoteSals)
                Array.Clear(notes, 0, notes.Length);
        }

        /// <summary>
        /// Takes samples; for each hop completed, analyses the frame and hands it on with the index in
        /// samples of the hop's last sample (the frame is reused: copy what is kept).
        /// </summary>
        public void Analyse(ArraySlice samples, Action<SalienceFrame, int> onFrame)
        {
            for (int i = 0; i < samples.Count; i++)
            {
                float sample = samples.Data[samples.Offset + i];
                window[written] = sample;
                written = (written + 1) % WindowSize;
                hopSquares += sample * sample;
                if (++hopFill < evaluator.hopSize)
                    continue;
                AnalyseHop();
                onFrame(frame, i);
                hopFill = 0;
                hopSquares = 0;
            }
        }

        private void AnalyseHop()
        {
            frame.Reset();
            frame.startsNewRecording = restarted;
            for (int n = 0; n < WindowSize; n++)
                ordered[n] = window[(written + n) % WindowSize];
            salience.CalculateSalience(frame.sals, ordered, evaluator.TimeFrequencyScale, -1, false);

            float sum = 0f;
            for (int bin = 0; bin < frame.sals.Length; bin++)
            {
                float value = frame.sals[bin] *= AmplitudeScale;
                frame.rawSals[bin] = value;
                frame.diffSals[bin] = restarted ? 0f : Math.Max(0f, value - previousSals[bin]);
                sum += value;
                if (value > frame.maxSal)
                {
                    frame.maxSal = value;
                    frame.maxSalId = bin;
                }
            }
            frame.meanSal = sum / frame.sals.Length;
            frame.pitchCurveSalienceIndex = frame.maxSalId;

            int half = WelEvaluator.BinsPerNote / 2;
            float[] earlier = earlierNoteSals[risePosition];
            for (int note = 0; note < frame.noteSals.Length; note++)
            {
                float strongest = 0f;
                int centre = note * WelEvaluator.BinsPerNote;
                for (int bin = Math.Max(0, centre - half); bin <= centre + half && bin < frame.sals.Length; bin++)
                    strongest = Math.Max(strongest, frame.sals[bin]);
                frame.noteSals[note] = strongest;
                frame.rawNoteSals[note] = strongest;
                float rise = Math.Max(0f, strongest - earlier[note]);
                frame.nDiffSals[note] = rise;
                frame.onsetStrength += rise;
                frame.maxDiffSal = Math.Max(frame.maxDiffSal, rise);
            }

            float rms = (float)Math.Sqrt(hopSquares / evaluator.hopSize);
            frame.rmsMicTotal = rms;
            frame.rmsMicMinusCrosstalk = rms;
            frame.micStdCubeRoot = (float)Math.Pow(rms, 1.0 / 3.0);
            frame.micStdCubeRootAfterCT = frame.micStdCubeRoot;
            frame.loudness = rms;

            Array.Copy(frame.sals, previousSals, previousSals.Length);
            Array.Copy(frame.noteSals, earlier, earlier.Length);
            risePosition = (risePosition + 1) % RiseHops;
            restarted = false;
        }
    }
}
