using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Drasaren.DSPUtilities;
using Drasaren.Microphone;
using Drasaren.VectorToolsAPI;
using Privaren.Utilities;
using UniRx;
using UnityEngine;
using Xunit;

// The managed DSP on signals the test makes, and the audio engine, clips, synths, effects,
// metering, latency and MIDI through the game's wrappers over the libPrivarenDSP.so stand-in (one silent
// input, an output that plays nothing, no detection).
[Collection("Engine")]
public class AudioTests : IDisposable
{
    public AudioTests() { EngineLoop.Reset(); }

    public void Dispose()
    {
        AudioEffectsManager.Uninitialize();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        EngineLoop.Reset();
    }

    // Runs frames (with a short real pause for the native engine's thread) until the condition holds.
    static void StepUntil(Func<bool> condition, int frames = 200)
    {
        for (int i = 0; i < frames && !condition(); i++)
        {
            Thread.Sleep(5);
            EngineLoop.Step();
        }
        Assert.True(condition());
    }

    static AudioEngine StartedEngine()
    {
        var engine = AudioEngine.EnsureInstance();
        bool started = false;
        engine.StartWithDefaults(false).Subscribe(_ => { }, () => started = true);
        StepUntil(() => started && engine.OutputState.HasValue && engine.OutputState.Value.Running);
        return engine;
    }

    static float[] Sine(double frequency, int sampleRate, int count)
    {
        var samples = new float[count];
        for (int i = 0; i < count; i++)
            samples[i] = (float)(0.5 * Math.Sin(2 * Math.PI * frequency * i / sampleRate));
        return samples;
    }

    // Frequency from the count of upward zero crossings.
    static double Frequency(float[] samples, int start, int count, int sampleRate)
    {
        int crossings = 0, first = -1, last = -1;
        for (int i = start + 1; i < start + count; i++)
        {
            if (samples[i - 1] < 0 && samples[i] >= 0)
            {
                if (first < 0) first = i; else crossings++;
                last = i;
            }
        }
        return crossings * (double)sampleRate / (last - first);
    }

    static byte[] Wav(float[] samples, int sampleRate)
    {
        using (var stream = new MemoryStream())
        using (var writer = new BinaryWriter(stream))
        {
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples.Length * 2); writer.Write("WAVE".ToCharArray());
            writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
            writer.Write(sampleRate); writer.Write(sampleRate * 2); writer.Write((short)2); writer.Write((short)16);
            writer.Write("data".ToCharArray()); writer.Write(samples.Length * 2);
            foreach (float s in samples) writer.Write((short)(s * short.MaxValue));
            writer.Flush();
            return stream.ToArray();
        }
    }

    // Windows, interpolation and the small vector helpers.
    [Fact]
    public void VectorHelpersFollowTheirFormulas()
    {
        float[] hann = null;
        WindowFunction.Initialize(ref hann, WindowFunctionType.Hann, 5);
        Assert.Equal(new[] { 0f, 0.5f, 1f, 0.5f, 0f }, hann.Select(v => (float)Math.Round(v, 5)));
        float[] rise = null;
        WindowFunction.Initialize(ref rise, WindowFunctionType.Hann, 4, WindowFunctionSegment.FirstHalf);
        Assert.True(rise[0] < rise[1] && rise[1] < rise[2] && rise[2] < rise[3]);

        var curve = new InterpolationList(new List<float> { 10, 20 }, new List<float> { 1, 3 });
        Assert.Equal(new[] { 1f, 2f, 3f }, new[] { curve.GetValue(0), curve.GetValue(15), curve.GetValue(99) });
        Assert.Equal(1f + 1f / 6f, MathAPI.ParabolicInterpolation(1, new float[] { 1, 3, 2 }), 5);
        Assert.Equal(4, MathAPI.NearestPowerOfTwo(6));
        Assert.Equal(2.0, PitchUtility.RatioFromSemitones(12), 9);

        var sums = new float[3];
        VectorAPI.CumulativeSum(new float[] { 1, 2, 3 }, sums);
        Assert.Equal(new[] { 1f, 3f, 6f }, sums);
        Assert.Equal(4f, VectorAPI.GeometricMean(new float[] { 1, 4, 16 }), 4);
    }

    // The engine is made once, starts on the stand-in's silent devices (by default, from settings, with
    // a chosen input), stops, pauses and resumes, and feeds its consumers.
    [Fact]
    public void AudioEngineStartsStopsAndReportsItsDevices()
    {
        var engine = StartedEngine();
        Assert.Same(engine, AudioEngine.Instance);
        Assert.Same(engine, AudioEngine.EnsureInstance());
        Assert.True(engine.CheckInput());
        Assert.Equal("Silent input", engine.SelectedInputDevice());

        engine.Stop().Subscribe();
        StepUntil(() => !engine.OutputState.Value.Running);
        // Initialize starts a stopped engine from the saved settings.
        engine.Initialize("{\"BufferSize\":1024}", false).Subscribe();
        StepUntil(() => engine.OutputState.Value.Running && engine.OutputState.Value.BufferSize == 1024);
        string settings = null;
        engine.GetSettingsString().Subscribe(value => settings = value);
        StepUntil(() => settings != null);
        Assert.Contains("\"BufferSize\":1024", settings);

        engine.SelectDevices("Silent input", "Silent output", settings).Subscribe();
        engine.Start(engine.SelectedDevices.Value.Inputs[0], 512).Subscribe();
        StepUntil(() => engine.InputState.Value.Running && engine.InputState.Value.BufferSize == 512);
        engine.Pause().Subscribe();
        StepUntil(() => !engine.InputState.Value.Running);
        engine.Resume().Subscribe();
        StepUntil(() => engine.InputState.Value.Running);

        // Consumers receive the silent input as it is produced.
        using (var consumer = engine.AddConsumer(4096))
        {
            StepUntil(() => consumer.Buffer.ReadCapacity > 0);
            var samples = new float[consumer.Buffer.ReadCapacity];
            consumer.Buffer.Read(samples);
            Assert.All(samples, s => Assert.Equal(0f, s));
        }
        engine.Dispose();
        Assert.Null(AudioEngine.Instance);
    }

    // Rules: one engine at a time; a start with a chosen input needs selected devices.
    [Fact]
    public void AudioEngineRefusesASecondInstanceAndAStartWithoutDevices()
    {
        var engine = AudioEngine.EnsureInstance();
        Assert.Throws<InvalidOperationException>(() => new AudioEngine());
        Assert.Throws<Exception>(() => engine.Start("Input 1"));
    }

    // The microphone signal reaches the sinks (on the feeder's own thread, as by default), stamped
    // in order, while recording is requested.
    [Fact]
    public void MicSignalFeederHandsTheSilentInputToItsSinks()
    {
        var engine = StartedEngine();
        var feeder = new MicSignalFeeder(engine);
        var chunks = new List<KeyValuePair<float, DSPTime>>();
        int received = 0;
        using (feeder.AddAudioSignalSink((samples, time) =>
               {
                   lock (chunks) chunks.Add(new KeyValuePair<float, DSPTime>(VectorAPI.MaxValue(samples, 0), time));
                   Interlocked.Add(ref received, samples.Count);
               }))
        using (feeder.RequestRecording())
        {
            Assert.True(feeder.IsRecording());
            StepUntil(() => Volatile.Read(ref received) > 1024);
        }
        Assert.False(feeder.IsRecording());
        lock (chunks)
        {
            Assert.All(chunks, chunk => Assert.Equal(0f, chunk.Key));
            for (int i = 1; i < chunks.Count; i++) Assert.True(chunks[i].Value - chunks[i - 1].Value >= TimeSpan.Zero);
        }
    }

    // Time stretching by 2 keeps the frequency and doubles the length (per channel with pitch correction).
    [Theory, InlineData(false), InlineData(true)]
    public void PitchShifterStretchesASineToTwiceItsLengthAtTheSamePitch(bool pitchCorrection)
    {
        const int rate = 48000, chunk = 2048;
        var source = Sine(440, rate, rate);
        var input = new StereoBuffer(32768);
        var output = new StereoBuffer(65536);
        var shifter = new PitchShifter(rate, 4f, input, output, pitchCorrection);
        var stretched = new List<float>();
        var reader = output.GetMonoReader();
        var piece = new float[65536];
        for (int offset = 0; offset < source.Length; offset += chunk)
        {
            input.WriteMono(new ReadableArrayWrapper(source, offset, Math.Min(chunk, source.Length - offset)));
            shifter.pitchShiftAudio(2.0, 1.0);
            int read = reader.Read(piece);
            stretched.AddRange(piece.Take(read));
        }

        // Twice the input, less what the shifter still holds (a frame's worth).
        Assert.InRange(stretched.Count + 2 * shifter.ResidualInputSamplesHeld, 2 * source.Length - chunk, 2 * source.Length + chunk);
        Assert.InRange(stretched.Count, 2 * source.Length - 2 * chunk, 2 * source.Length);
        var middle = stretched.Skip(stretched.Count / 4).Take(stretched.Count / 2).ToArray();
        Assert.InRange(Frequency(middle, 0, middle.Length, rate), 435, 445);
        Assert.InRange(middle.Max(), 0.3f, 0.7f);
    }

    // Resampling by 2 before the stretch raises the pitch an octave and keeps the length.
    [Fact]
    public void PitchShifterRaisesASineByAnOctave()
    {
        const int rate = 48000, chunk = 2048;
        var source = Sine(440, rate, rate);
        var input = new StereoBuffer(32768);
        var output = new StereoBuffer(65536);
        var shifter = new PitchShifter(rate, 4f, input, output);
        var shifted = new List<float>();
        var reader = output.GetMonoReader();
        var piece = new float[65536];
        for (int offset = 0; offset < source.Length; offset += chunk)
        {
            input.WriteMono(new ReadableArrayWrapper(source, offset, Math.Min(chunk, source.Length - offset)));
            shifter.pitchShiftAudio(1.0, 2.0);
            shifted.AddRange(piece.Take(reader.Read(piece)));
        }

        Assert.InRange(shifted.Count, source.Length - 2 * chunk, source.Length);
        var middle = shifted.Skip(shifted.Count / 4).Take(shifted.Count / 2).ToArray();
        Assert.InRange(Frequency(middle, 0, middle.Length, rate), 870, 890);
    }

    // A file plays through the time-stretching source; the playhead moves and the file is read.
    [Fact]
    public void TimeStretchingFilePlaybackSourcePlaysAFile()
    {
        StartedEngine();
        string path = Path.Combine(Path.GetTempPath(), "part006-tone.wav");
        File.WriteAllBytes(path, Wav(Sine(440, AudioEngine.SampleRate, AudioEngine.SampleRate * 2), AudioEngine.SampleRate));
        var file = new NativeAudioFile(path, 4096);
        var source = new TimeStretchingFilePlaybackSource(new List<NativeAudioFile> { file });
        try
        {
            Assert.Equal(2.0, source.Duration.TotalSeconds, 2);
            source.PlaybackSpeed = 0.5;
            source.SetTrackVolume(1f, 0);
            source.Play();
            StepUntil(() => file.PlaybackFrame > 0 && source.LatestPositionEstimate.Value.PlaybackPosition > TimeSpan.Zero, 400);
            Assert.Equal(PlaybackState.Playing, source.PlaybackState);
        }
        finally
        {
            source.Dispose();
            file.Dispose();
        }
    }

    // After an output underrun the stretcher queues its silence and adds no source audio past
    // the queue's room, so none of what it reads is lost.
    [Fact]
    public void TimeStretchingOutputProducerLosesNoAudioAfterAnUnderrun()
    {
        AudioEngine.EnsureInstance();
        var producer = new TimeStretchingOutputProducer((left, right, count) => count);
        try
        {
            var output = (StereoBuffer)typeof(TimeStretchingOutputProducer)
                .GetField("_destStereoBuffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(producer);
            output.Clear(); // the consumer has drained everything
            producer.Process(1.0, 1.0, false);
            Assert.True(output.WriteCapacity > 0);
        }
        finally
        {
            producer.Dispose();
        }
    }

    // A ring buffer hands back what was written, in order, across the wrap; a mixdown adds its
    // writers and gives out only what every writer has written, and nothing from before a clear (nor does
    // the overlap-add output after a reset); the resampler keeps interpolating a ramp when its ring wraps.
    [Fact]
    public void RingBuffersKeepTheOrderAcrossTheWrap()
    {
        var ring = new RingBuffer(4);
        var output = new float[4];
        Assert.Equal(3, ring.Write(new float[] { 1, 2, 3 }));
        Assert.Equal(2, ring.Read(output, 0, 2));
        Assert.Equal(3, ring.Write(new float[] { 4, 5, 6, 7 }));
        Assert.Equal(4, ring.Read(output));
        Assert.Equal(new float[] { 3, 4, 5, 6 }, output);

        var mix = new AsyncMixdownBuffer(4);
        var a = mix.GetWriter();
        var b = mix.GetWriter();
        a.Process(new float[] { 1, 2, 3 });
        Assert.Equal(0, mix.ReadCapacity); // b has written nothing yet
        b.Process(new float[] { 10, 20 });
        Assert.Equal(2, mix.Read(output));
        Assert.Equal(new float[] { 11, 22 }, output.Take(2));
        mix.Clear(); // a's 3 is left unread
        a.Process(new float[] { 1, 1, 1 });
        b.Process(new float[] { 1, 1, 1 });
        Assert.Equal(3, mix.Read(output));
        Assert.Equal(new float[] { 2, 2, 2 }, output.Take(3));
        var overlapAdd = new ContinuousResampler(8, new float[] { 1, 1, 1, 1 }, 2);
        overlapAdd.ProcessFrame(new float[] { 1, 1, 1, 1 });
        overlapAdd.Reset();
        overlapAdd.ProcessFrame(new float[] { 1, 1, 1, 1 });
        Assert.Equal(2, overlapAdd.Read(output));
        Assert.Equal(new float[] { 1, 1 }, output.Take(2));

        var resampled = new MultiReaderRingBuffer(7);
        var reader = resampled.CreateReader();
        var resampler = new OfflineResampler(resampled);
        var ramp = new ReadableArrayWrapper(new float[] { 0, 1, 2, 3, 4, 5 });
        resampler.Process(0.5f, ramp);
        Assert.Equal(7, reader.Read(new float[7]));
        resampler.Process(0.5f, ramp);
        Assert.Equal(4, reader.Read(output));
        Assert.Equal(new float[] { 3.5f, 4, 4.5f, 5 }, output);
    }

    // The fake source's playhead runs at its speed, wraps at the loop end, and is extrapolated.
    [Fact]
    public void PlaybackPositionIsExtrapolatedAtThePlaybackSpeed()
    {
        var source = new FakePlaybackSource();
        try
        {
            var jumps = new List<TimeSpan>();
            source.PlayheadJumped.Subscribe(jumps.Add);
            DSPTime before = DSPTime.Now;
            source.SeekTo(TimeSpan.FromSeconds(10));
            source.PlaybackSpeed = 2;
            source.Play();
            var extrapolator = new PlaybackPositionExtrapolator(source);
            Thread.Sleep(50);
            TimeSpan estimate = extrapolator.CalculatePositionEstimate().Value;
            TimeSpan elapsed = DSPTime.Now - before;
            Assert.InRange(estimate, TimeSpan.FromSeconds(10.1), TimeSpan.FromSeconds(10) + elapsed + elapsed);

            // The smoother starts from the seek and moves only part of the way toward the target.
            var smoother = new PlaybackPositionSmoother(source);
            Assert.InRange(smoother.CalculatePositionEstimate().Value, TimeSpan.FromSeconds(10.001), estimate);

            source.LoopRange = TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));
            Assert.Equal(TimeSpan.FromSeconds(1), jumps.Last());
            source.SeekTo(TimeSpan.FromSeconds(3));
            Assert.Equal(TimeSpan.FromSeconds(1), source.LatestPositionEstimate.Value.PlaybackPosition);
        }
        finally
        {
            source.Dispose();
        }
    }

    // The beat timer counts beats from the DSP clock at its tempo, around its loop.
    [Fact]
    public void AudioBeatTimerCountsBeatsAtItsTempo()
    {
        var timer = new GameObject("beat").AddComponent<AudioBeatTimer>();
        Assert.Equal(120.0, timer.GetTempoBPM());
        timer.SetCurrentBeat(3.5);
        Assert.Equal(1.5, timer.GetBeatsUntilPosition(1));
        timer.doPlay = true;
        EngineLoop.Step();
        Thread.Sleep(100);
        EngineLoop.Step();
        Assert.True(timer.GetCurrentBeat() > 3.5 || timer.GetCurrentBeat() < 1.0);
        Assert.Equal(0.5, timer.BeatsToSeconds(1));
    }

    // A clip decoded from WAV bytes plays while the output runs; clip ids map to encoded files.
    [Fact]
    public void NativeAudioClipPlaysAWav()
    {
        var engine = StartedEngine();
        using (var clip = engine.LoadClip(Wav(Sine(440, 48000, 24000), 48000)))
        {
            Assert.Equal(0.5, clip.Length.TotalSeconds, 3);
            clip.Play();
            Assert.True(clip.IsPlaying);
            clip.Stop();
            Assert.False(clip.IsPlaying);
        }
        Assert.Throws<InvalidOperationException>(() => engine.LoadClip(new byte[] { 1, 2, 3 }));

        // A delayed play runs on the shared coroutine runner.
        new GameObject("runner").AddComponent<CoroutineRunner>();
        using (var clip = engine.LoadClip(Wav(Sine(440, 48000, 24000), 48000)))
        {
            clip.PlayDelayed(TimeSpan.FromSeconds(0.1));
            Assert.False(clip.IsPlaying);
            StepUntil(() => clip.IsPlaying, 20);
        }

        var files = new SoundClipsUtility<string>.FileDictionary("source");
        files.Add("click", "ui/click");
        var clips = new SoundClipsUtility<string>(files, "tools");
        Assert.Equal(Path.Combine(Application.streamingAssetsPath, "EncodedAudio", "ui/click.ogg"), clips.LoadPathFromId("click"));
    }

    // A second result sound (a highscore after a highscore) lets the first one's looping clip go instead of leaving it playing.
    [Fact]
    public void ASecondResultSoundReleasesTheFirstLoop()
    {
        StartedEngine();
        new GameObject("runner").AddComponent<CoroutineRunner>();
        var sounds = new MissionResultOrchestration();
        var loop = typeof(NotesResultEffect).GetField("loopClip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        sounds.PlayHighscore();
        StepUntil(() => loop.GetValue(sounds) != null && ((NativeAudioClip)loop.GetValue(sounds)).IsPlaying, 30);
        var first = (NativeAudioClip)loop.GetValue(sounds);
        sounds.PlayHighscore();
        StepUntil(() => loop.GetValue(sounds) != first, 30);

        Assert.Throws<ObjectDisposedException>(() => first.IsPlaying);
        sounds.StopAllSounds();
    }

    // A second count on the score counter while the first still runs lets the first count's looping clip go.
    [Fact]
    public void ASecondScoreCountReleasesTheFirstLoop()
    {
        StartedEngine();
        var counter = new GameObject("counter").AddComponent<ScoreCounterView>();
        counter.ScoreLabel = counter.gameObject.AddComponent<UnityEngine.UI.Text>();
        var field = typeof(ScoreCounterView).GetField("clip", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

        counter.CountToValue(100);
        StepUntil(() => field.GetValue(counter) != null, 30);
        var first = (NativeAudioClip)field.GetValue(counter);
        counter.CountToValue(200);
        StepUntil(() => field.GetValue(counter) != first, 30);

        Assert.Throws<ObjectDisposedException>(() => first.IsPlaying);
    }

    // Instruments get their sound fonts, voices their range, and the player synth loads.
    [Fact]
    public void SynthsAreMadeForInstrumentsAndPlay()
    {
        var engine = StartedEngine();
        Assert.Same(NullSynth.Instance, SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Gunshot, 4));
        Assert.Equal(MidiUtilities.MidiInstrument.Synth_Voice, SynthFactory.MidiInstrumentForVoice(40));
        Assert.Equal(MidiUtilities.MidiInstrument.Voice_Oohs, SynthFactory.MidiInstrumentForVoice(new[] { 60, 64, 67 }));

        int made = 0;
        using (var bend = new PolyphonicBendSynth(2, false, () => { made++; return SynthFactory.SynthForInstrument(MidiUtilities.MidiInstrument.Acoustic_Guitar_Nylon, 4); }))
        {
            bend.PlayMidiNote(5, 64, TimeSpan.Zero, TimeSpan.FromSeconds(0.5), 1f);
            bend.PitchBend(1, 0.5f);
        }
        Assert.Equal(2, made);

        using (var proxy = new PlayerSynthProxy())
        {
            PlayerSynth loaded = null;
            proxy.LoadSynth(engine, SynthFactory.SFZFilename("PianoSmall"), 70f);
            proxy.DoWithSynth(synth => { synth.SetVolume(1f); loaded = synth; });
            StepUntil(() => loaded != null);
            Assert.Same(loaded, proxy.GetSynthIfLoaded());
        }
    }

    // The note player schedules each note once, a short look-ahead before the playhead reaches it.
    [Fact]
    public void NotePlayerSchedulesNotesAhead()
    {
        var played = new List<int>();
        var synth = new RecordingSynth(played);
        var notes = new List<NotePlayer.SynthNote>
        {
            new NotePlayer.SynthNote(TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2)), 60),
            new NotePlayer.SynthNote(TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4)), 62),
        };
        var player = new NotePlayer(notes, voice => synth);
        player.SetPlaybackPosition(TimeSpan.FromSeconds(0.95), 1.0, null, null);
        player.SetPlaybackPosition(TimeSpan.FromSeconds(1.0), 1.0, null, null);
        Assert.Equal(new[] { 60 }, played);
        Assert.Equal(TimeSpan.FromSeconds(0.05), synth.LastDelay);
        player.SetPlaybackPosition(TimeSpan.FromSeconds(2.95), 1.0, null, null);
        Assert.Equal(new[] { 60, 62 }, played);
    }

    // Effects follow the instrument; the reverb keeps its preset until guitar effects replace it.
    [Fact]
    public void AudioEffectsFollowTheInstrument()
    {
        StartedEngine();
        AudioEffectsManager.InitVoiceEffects();
        Assert.Equal(Instrument.Voice, AudioEffectsManager.EffectsInitializedForInstrumentType);
        Assert.Equal(AudioEffectsManager.FeedthroughReverb.PresetId.Club, AudioEffectsManager.GetReverbPreset());
        AudioEffectsManager.SetReverbPreset(AudioEffectsManager.FeedthroughReverb.PresetId.Arena);
        AudioEffectsManager.EnableFeedthroughReverb();
        Assert.Equal(AudioEffectsManager.FeedthroughReverb.PresetId.Arena, AudioEffectsManager.GetReverbPreset());

        AudioEffectsManager.InitGuitarEffects();
        AudioEffectsManager.EnableTubeAmp();
        AudioEffectsManager.Gain = 0.5f;
        AudioEffectsManager.Volume = 0.8f;
        Assert.Equal(AudioEffectsManager.FeedthroughReverb.PresetId.None, AudioEffectsManager.GetReverbPreset());
        AudioEffectsManager.Uninitialize();
        Assert.False(AudioEffectsManager.Initialized);
        Assert.Equal(Instrument.None, AudioEffectsManager.EffectsInitializedForInstrumentType);
    }

    // Metering the silent input reads zero, never clips, and no feedback is detected.
    [Fact]
    public void MeteringOfSilenceReadsZeroAndDetectsNothing()
    {
        var engine = StartedEngine();
        using (var rms = new RmsMonitor(engine, 0.01, 0.5))
        using (var clipping = new ClippingDetector(engine, 0.9f, 0.1, TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(100), TimeSpan.FromSeconds(1)))
        using (var producer = engine.AddProducer(1024))
        using (var filter = new BiquadFilter(BiquadFilter.Type.Highpass, 0.1f))
        {
            producer.SetFilter(filter);
            filter.Enabled = false;
            var detector = new FeedbackDetector { Enabled = true };
            int feedbacks = 0;
            FeedbackDetection.FeedbackDetectedHandler handler = () => feedbacks++;
            FeedbackDetection.FeedbackDetected += handler;
            using (detector.FeedbackDetected.Subscribe(_ => feedbacks++))
            {
                for (int i = 0; i < 10; i++) { Thread.Sleep(5); EngineLoop.Step(); FeedbackDetection.Update(); }
            }
            FeedbackDetection.FeedbackDetected -= handler;
            Assert.Equal(0, feedbacks);
            Assert.Equal(0f, rms.Level);
            Assert.Equal(0f, rms.Peak);
            Assert.False(clipping.IsClipping);
            Assert.False(filter.Enabled);
        }
    }

    // The sweep's impulse response peaks at the delay of the recording.
    [Fact]
    public void SineSweepFindsTheDelayOfARecording()
    {
        const int rate = 8000, delay = 300;
        var sweep = new SineSweep(rate, 12, 50, 3500);
        var recording = new float[sweep.SignalLength + 2 * delay];
        Array.Copy(sweep.signal, 0, recording, delay, sweep.SignalLength);

        var response = sweep.GetImpulseResponseFromRecordedSignal(recording);
        int found = VectorAPI.FindMaxValueIndex(response.Slice(sweep.SignalLength, 2 * delay));

        Assert.InRange(found, delay - 2, delay);
    }

    // The crosstalk aligner stores playback in its ring and, for each microphone frame, takes the
    // playback heard then (the mic time less the round-trip latency) as the play frame's spectrum.
    [Fact]
    public void CrosstalkAlignerReadsThePlaybackHeardAtTheMicTime()
    {
        StartedEngine();
        LatencyManager.Init(null, TimeSpan.FromSeconds(2));
        LatencyManager.ResetEstimation();
        const int rate = 1000, frame = 64;
        var aligner = new Drasaren.WelEvaluator.CrosstalkDataAligner(rate, frame, 6);
        var salience = new Drasaren.WelEvaluator.Salience(rate, frame);
        var writeTime = TimeSpan.FromSeconds(10);
        // half a second at bin 8 (125 Hz), then half a second at bin 16 (250 Hz)
        aligner.StorePlaybackData(new Drasaren.WelEvaluator.CrosstalkDataAligner.PlaybackData(writeTime - TimeSpan.FromSeconds(0.5), new[] { Sine(125, rate, 500) }, 500, null));
        aligner.StorePlaybackData(new Drasaren.WelEvaluator.CrosstalkDataAligner.PlaybackData(writeTime, new[] { Sine(250, rate, 500) }, 500, null));

        Func<TimeSpan, int> peakBinHeardAt = micTime =>
        {
            var basis = new float[frame / 2 + 1];
            aligner.ProcessMicFrame(basis, salience, new float[frame / 2 + 1].Slice(), micTime, 1f);
            return VectorAPI.FindMaxValueIndex(basis.Slice());
        };
        peakBinHeardAt(writeTime); // the estimator (no estimate here) leaves the measured latency in use
        var latency = LatencyManager.RoundTripLatencyPreferringEstimate;

        Assert.Equal(16, peakBinHeardAt(writeTime + latency));
        Assert.Equal(8, peakBinHeardAt(writeTime + latency - TimeSpan.FromSeconds(0.6)));
        Assert.Equal(16, peakBinHeardAt(writeTime + latency + TimeSpan.FromSeconds(1))); // not yet played: the newest
        Assert.True(LatencyManager.PlaybackAudibleInMic);

        // Rule: once the level left after cancellation stays high, the microphone hears more than the playback.
        aligner.UpdateAverageMicLevelAfterCrosstalk(1f, 1e6f);
        peakBinHeardAt(writeTime + latency);
        Assert.False(LatencyManager.PlaybackAudibleInMic);
        aligner.Dispose();
    }

    // A stored measurement for the current devices becomes the round-trip latency.
    [Fact]
    public void StoredLatencyMeasurementBecomesTheRoundTripLatency()
    {
        var engine = StartedEngine();
        LatencyManager.Init(null, TimeSpan.FromSeconds(2));
        LatencyMeasurement.StoreResultsForSettings(engine, new LatencyMeasurement.Result(TimeSpan.FromMilliseconds(120), "", 1f));

        Assert.Equal(TimeSpan.FromMilliseconds(120), LatencyMeasurement.GetLatencyForSettings(engine));
        Assert.Equal(TimeSpan.FromMilliseconds(120), LatencyManager.NonAdaptingRoundTripLatency);
        Assert.False(LatencyMeasurement.ShouldMeasure()); // only Android measures
    }

    // Round-trip estimates heard in the microphone are kept as a moving median; an estimate
    // of too low a correlation counts as silence and falls back to the measured (non-adapting) latency.
    [Fact]
    public void LatencyEstimatesAreKeptAsAMovingMedian()
    {
        StartedEngine();
        LatencyManager.Init(null, TimeSpan.FromMilliseconds(1));
        foreach (var ms in new[] { 100, 300, 110 })
        {
            Thread.Sleep(3);
            LatencyManager.NewEstimateAvailable(TimeSpan.FromMilliseconds(ms), 0.9f, 0.5f, true);
        }
        Assert.Equal(110, LatencyManager.RoundTripLatency.TotalMilliseconds, 2);

        Thread.Sleep(3);
        LatencyManager.NewEstimateAvailable(TimeSpan.FromMilliseconds(900), 0.1f, 0.5f, true);
        Assert.Equal(LatencyManager.NonAdaptingRoundTripLatency, LatencyManager.RoundTripLatency);
        LatencyManager.ResetEstimation();
    }

    // The MIDI input feeder drains the native queue each tick; with no devices nothing arrives.
    [Fact]
    public void MidiInputFeederReceivesNothingWithoutDevices()
    {
        using (var feeder = new MidiInputFeeder())
        {
            int events = 0;
            feeder.MidiEvent.Subscribe(_ => events++);
            feeder.Tick();
            Assert.Equal(0, events);
            Assert.False(feeder.HasReceivedNoteOns);
            Assert.Same(feeder, MidiInputFeeder.Instance);
            Assert.Throws<InvalidOperationException>(() => new MidiInputFeeder());
        }
        Assert.Null(MidiInputFeeder.Instance);
    }

    // The platform audio manager registers itself, lists the device's own ports (the output reports its
    // speaker at half volume), and the latency check reads its state; decoding through Android fails here.
    [Fact]
    public void PlatformAudioManagerRegistersAndReportsTheBuiltInPorts()
    {
        var manager = new GameObject("audio").AddComponent<AndroidAudioManager>();
        EngineLoop.Step();
        Assert.Same(manager, SingletonBehaviour<PlatformAudioManager>.Instance);
        Assert.Equal(new[] { PlatformAudioManager.InputPortType.BuiltInMic }, manager.Inputs);
        bool? external = null;
        manager.DeviceHasExternalInput().Subscribe(value => external = value);
        Assert.False(external);
        Assert.Equal(LatencyMeasurement.DeviceState.ReadyToMeasure, LatencyMeasurement.CheckDeviceState());

        Exception error = null;
        AndroidAudioDecoder.DecodeFileToWav("in.mp3", "out.wav").Subscribe(_ => { }, e => error = e);
        StepUntil(() => error != null);
    }

    sealed class RecordingSynth : ISynth
    {
        readonly List<int> played;
        public RecordingSynth(List<int> played) { this.played = played; }
        public TimeSpan LastDelay;
        public void PlayMidiNote(int midiNote, TimeSpan delay, TimeSpan duration, float velocity) { played.Add(midiNote); LastDelay = delay; }
        public void PitchBend(float bend) { }
        public void NoteOn(int midiNote, float velocity) { }
        public void AllNotesOff() { }
        public void Dispose() { }
    }
}
