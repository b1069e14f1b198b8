using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Drasaren.DSPUtilities;
using Drasaren.MeterTracker;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using MusicXMLUtils.Structure;
using Privaren.Analysis;
using UniRx;
using UnityEngine;
using Xunit;

// The jobs that listen, through the game's own classes over the libPrivarenDSP.so stand-in: the input
// device playing a WAV (PRIVAREN_INPUT_WAV) to the tuner, MIDI from a file (PRIVAREN_MIDI_INPUT), and the
// analysers computing from the sound they are given. The sounds are made here.
[Collection("Engine")]
public class DspInputTests : IDisposable
{
    readonly List<string> files = new List<string>();

    public DspInputTests() { EngineLoop.Reset(); }

    public void Dispose()
    {
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        unsetenv("PRIVAREN_INPUT_WAV");
        unsetenv("PRIVAREN_MIDI_INPUT");
        EngineLoop.Reset();
        foreach (var file in files) File.Delete(file);
    }

    // The settings are read by the native library, so they go to the process environment it reads.
    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    string TempFile(string extension, byte[] bytes)
    {
        string path = Path.Combine(Path.GetTempPath(), "dsp-" + Guid.NewGuid() + extension);
        File.WriteAllBytes(path, bytes);
        files.Add(path);
        return path;
    }

    // A mono 16-bit PCM WAV of the samples.
    string Wav(float[] samples, int rate)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write("RIFF".ToCharArray()); writer.Write(36 + 2 * samples.Length); writer.Write("WAVEfmt ".ToCharArray());
        writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(rate); writer.Write(2 * rate);
        writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(2 * samples.Length);
        foreach (float s in samples) writer.Write((short)Math.Round(Math.Max(-1f, Math.Min(1f, s)) * 32767));
        writer.Flush();
        return TempFile(".wav", stream.ToArray());
    }

    // Plucked notes: each frequency with five harmonics, decaying, from the start second on.
    static float[] Pluck(int rate, double seconds, double start, params double[] frequencies)
    {
        var samples = new float[(int)(seconds * rate)];
        for (int i = (int)(start * rate); i < samples.Length; i++)
        {
            double t = (double)i / rate - start, sum = 0;
            foreach (double f in frequencies)
                for (int h = 1; h <= 5; h++) sum += Math.Sin(2 * Math.PI * f * h * t) / (h * h);
            samples[i] = (float)(0.25 * sum * Math.Exp(-t / 2));
        }
        return samples;
    }

    static void StepUntil(Func<bool> condition)
    {
        for (int i = 0; i < 400 && !condition(); i++) { Thread.Sleep(5); EngineLoop.Step(); }
        Assert.True(condition());
    }

    static AudioEngine StartedEngine()
    {
        bool started = false;
        AudioEngine.EnsureInstance().StartWithDefaults(false).Subscribe(_ => { }, () => started = true);
        StepUntil(() => started && AudioEngine.Instance.OutputState.HasValue && AudioEngine.Instance.OutputState.Value.Running);
        return AudioEngine.Instance;
    }

    // Job: the tuner hears the open A string (110 Hz, played 16 cents sharp) that the input device plays
    // from PRIVAREN_INPUT_WAV once tuning starts, among a guitar's strings as the tuner screen gives them
    // (high string first), and the engine's input level reads the same sound.
    [Fact]
    public void TunerHearsTheOpenAStringOfTheInputWav()
    {
        setenv("PRIVAREN_INPUT_WAV", Wav(Pluck(44100, 4, 0, 111), 44100), 1);
        var engine = StartedEngine();
        using (var tuner = new Tuner(new MicSignalFeeder(engine), 36, 70))
        {
            tuner.SetTuningNotes(new[] { 329.63f, 246.94f, 196f, 146.83f, 110f, 82.41f });
            tuner.SetMode(-1);
            tuner.SetListening(true);

            Tuner.IState seen = null;
            StepUntil(() => { tuner.UpdateFromState(state => seen = state); return seen.CanHearANote; });

            Assert.Equal(4, seen.CurrentNote);
            Assert.InRange(seen.FrequencyDifference, 12f, 20f);
            int latest = (seen.CurrentTuningOutputId + Tuner.TuningOutputCount - 1) % Tuner.TuningOutputCount;
            Assert.InRange(seen.TuningOutputs[latest], 0.12f, 0.2f);
            Assert.Null(seen.PossibleWrongStringId);
            Assert.True(engine.InputLevel() > 0.01f);

            // Rule: tuning the D string by hand while the A string sounds names the A string as the wrong one.
            tuner.SetMode(3);
            StepUntil(() => { tuner.UpdateFromState(state => seen = state); return seen.PossibleWrongStringId.HasValue; });
            Assert.Equal(3, seen.CurrentNote);
            Assert.Equal(4, seen.PossibleWrongStringId);
        }
    }

    // Job: the pitch tracker follows a sung tone's salience to its pitch (A3, 220 Hz) over the last frames.
    [Fact]
    public void PitchTrackerFindsTheToneOfTheSalienceFrames()
    {
        const int rate = 44100, frame = 4096;
        var parameters = new Chroma.Parameters(rate, frame, frame / 2);
        var buffers = new Chroma.Buffers(parameters);
        float[] tone = Pluck(rate, 1, 0, 220);
        using (var tracker = new PitchTracker(parameters.frameHop / (float)rate, parameters.salienceBinsPerNote))
        {
            for (int start = 0; start + frame <= tone.Length; start += frame / 2)
            {
                Array.Copy(tone, start, buffers.frameData, 0, frame);
                buffers.salienceObject.CalculateSalience(buffers.sals, buffers.frameData, buffers.salsFreqs, -1, true);
                tracker.ProcessNewFrame(buffers.sals);
            }
            var curve = new int[PitchTracker.numBacktrackingFrames];
            tracker.GetBacktrackedPitchCurveInLatestFrames(curve);

            Assert.All(curve, bin => Assert.InRange(FrequencyScale.HzToMidiNote(buffers.salsFreqs[bin]), 56.5f, 57.5f));
        }
    }

    // Job: a 44.1 kHz WAV of a low D major chord (D3 F#3 A3, from 0.5 s) read at 48 kHz as the editor's loader
    // reads it is estimated as one D major chord through the chord estimator and its frame processor (its low
    // notes fall between the spectrum's bins); the silence before it is no chord.
    [Fact]
    public void ChordOfAWavIsEstimatedAsDMajor()
    {
        const int rate = 48000;
        string wav = Wav(Pluck(44100, 3, 0.5, 146.83, 185.00, 220.00), 44100);
        var left = new float[rate * 3];
        var right = new float[rate * 3];
        int read;
        using (var file = new NativeAudioFile(wav, 1024, true, rate))
            read = file.Read(left, 0, right, 0, left.Length);

        using (var estimator = new CMJChordEstimator(new CMJChordEstimator.Parameters(rate)))
        {
            var processor = new CMJChordEstimateProcessor(estimator);
            for (int offset = 0; offset < read;)
                offset += processor.Process(new ArraySlice(left, offset, read - offset), null);
            var chords = estimator.GetChordEstimates();

            var chord = Assert.Single(chords);
            Assert.Equal(Step.D, chord.Harmony.GetSingleRoot().RootStep.Value);
            Assert.Equal(0m, chord.Harmony.GetSingleRoot().RootAlter.Value);
            Assert.Equal(KindValue.Major, chord.Harmony.GetSingleKindValue());
            Assert.InRange(chord.Position.Start.TotalSeconds, 0.35, 0.55);
        }
    }

    // Job: a song's chroma and rough waveform are read from its WAV: the chord's pitch classes lead the
    // chroma, and the waveform is silent before the chord and loud in it.
    [Fact]
    public void ChromaAndWaveformAreReadFromAWav()
    {
        string wav = Wav(Pluck(44100, 3, 0.5, 261.63, 329.63, 392.00), 44100);

        ChromaData chroma = ChromaData.ReadFromFile(wav);
        RoughWaveform waveform = RoughWaveform.ReadFromFile(wav);

        Assert.Equal(4096, chroma.Parameters.frameSize);
        Assert.InRange(chroma.Duration.TotalSeconds, 2.85, 3.0);
        Chroma average = Chroma.AverageChromaForPeriod(chroma.ChromaFrames, chroma.Parameters, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        Assert.Equal(new[] { 0, 4, 7 }, Enumerable.Range(0, Chroma.Count).OrderByDescending(i => average[i]).Take(3).OrderBy(i => i));
        Assert.Equal(0f, waveform.GetApproximateWaveformAmplitudeAtTime(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.3)));
        Assert.True(waveform.GetApproximateWaveformAmplitudeAtTime(TimeSpan.FromSeconds(0.6), TimeSpan.FromSeconds(0.8)) > 0.2f);
    }

    // Job: the onset envelope the meter tracker reads (its bands, two values a hop) peaks where a note
    // starts after silence (1 s).
    [Fact]
    public void OnsetEnvelopePeaksWhereTheNoteStarts()
    {
        const int rate = 44100;
        var meter = new MeterParameters(rate);
        float[] audio = Pluck(rate, 2, 1, 196);
        using (var onsets = new Onsets(rate, meter.TFbandCount, meter.TFframeSz, 2))
        {
            var processor = new OnsetsProcessor(onsets);
            for (int offset = 0; offset + onsets.FrameSz <= audio.Length;)
                offset += processor.Process(new ArraySlice(audio, offset), null);
            using (Onsets.Result result = onsets.ProcessAcrossTime())
            {
                Func<int, float> flux = frame => Enumerable.Range(0, result.Bands).Sum(band => result[band, frame]);
                int peak = Enumerable.Range(0, result.Frames).OrderByDescending(flux).First();

                Assert.Equal(meter.TFbandCount, result.Bands);
                Assert.InRange(peak / onsets.EnvelopeSamplingRate, 0.97f, 1.03f);
                Assert.Equal(0f, flux((int)(0.5f * onsets.EnvelopeSamplingRate)));
            }
        }
    }

    // Job: latency calibration finds the round trip (137 ms) between bursts played and the microphone
    // hearing them, from the two signals as they come in.
    [Fact]
    public void LatencyEstimatorFindsTheRoundTripOfThePlayback()
    {
        const int rate = 48000, block = 480, delay = 137 * rate / 1000;
        var random = new System.Random(1);
        var playback = new float[3 * rate];
        var mic = new float[playback.Length];
        for (int i = 0; i < playback.Length; i++)
            playback[i] = (i / (rate / 10)) % 3 == 0 || (i / (rate / 7)) % 5 == 1 ? (float)random.NextDouble() - 0.5f : 0f;
        for (int i = delay; i < mic.Length; i++)
            mic[i] = 0.5f * playback[i - delay] + 0.01f * ((float)random.NextDouble() - 0.5f);

        using (var estimator = new LatencyEstimator(rate))
        {
            TimeSpan tau = TimeSpan.Zero;
            float relevance = 0;
            LatencyEstimateRejectReason reason = LatencyEstimateRejectReason.none;
            for (int start = 0; start < playback.Length; start += block)
            {
                estimator.UpdateSpectrogramOfPlayback(new ArraySlice(playback, start, block));
                estimator.UpdateSpectrogramOfMic(new ArraySlice(mic, start, block));
                var now = TimeSpan.FromSeconds((start + block) / (double)rate);
                estimator.UpdateRoundTripLatencyEstimate(out tau, out relevance, out reason, now, now, 1f);
            }

            Assert.Equal(LatencyEstimateRejectReason.none, reason);
            Assert.InRange(tau.TotalMilliseconds, 133, 141);
            Assert.True(relevance > LatencyEstimator.reliabilityThreshold);
        }
    }

    // Job: MIDI piano from PRIVAREN_MIDI_INPUT: the file's device is listed, and once the game opens it its
    // note-ons and note-offs (C4 at 0 s, E4 at 0.1 s) arrive in order through the MIDI input feeder.
    [Fact]
    public void MidiInputFeederPlaysTheNotesOfTheMidiFile()
    {
        // one track, 480 ticks a quarter at 120 BPM (96 ticks = 0.1 s): C4 on, C4 off and E4 on at 96, E4 off at 192
        byte[] track = { 0x00, 0x90, 60, 100, 0x60, 0x80, 60, 0, 0x00, 0x90, 64, 90, 0x60, 0x90, 64, 0, 0x00, 0xFF, 0x2F, 0x00 };
        var midi = new List<byte> { (byte)'M', (byte)'T', (byte)'h', (byte)'d', 0, 0, 0, 6, 0, 0, 0, 1, 0x01, 0xE0, (byte)'M', (byte)'T', (byte)'r', (byte)'k', 0, 0, 0, (byte)track.Length };
        midi.AddRange(track);
        setenv("PRIVAREN_MIDI_INPUT", TempFile(".mid", midi.ToArray()), 1);

        List<string> devices = null;
        using (var manager = new MidiDeviceManager())
        using (manager.Devices.Subscribe(list => devices = list))
        {
            EngineLoop.Step();
            Assert.Single(devices);
        }
        var events = new List<NativeMidiEvent>();
        using (var feeder = new MidiInputFeeder())
        {
            feeder.MidiEvent.Subscribe(events.Add);
            StepUntil(() => { feeder.Tick(); return events.Count == 4; });
            Assert.True(feeder.HasReceivedNoteOns);
        }
        Assert.Equal(new[] { "60:100", "60:0", "64:90", "64:0" }, events.Select(e => e.MidiNote + ":" + e.Velocity));
        Assert.InRange((events[2].TimeStamp - events[0].TimeStamp).TotalSeconds, 0.099, 0.101);
    }
}
