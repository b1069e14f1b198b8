using System;
using System.Threading;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using Xunit;

// The string tuner (Drasaren.WelEvaluator.Tuner) over the libPrivarenDSP.so stand-in, which hears
// nothing: the state the tuner screen reads, and tuning mode holding the microphone; the sound-card
// port names of the input page.
[Collection("Engine")]
public class TunerTests : IDisposable
{
    public TunerTests() { EngineLoop.Reset(); }

    public void Dispose()
    {
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        EngineLoop.Reset();
    }

    static AudioEngine StartedEngine()
    {
        var engine = AudioEngine.EnsureInstance();
        bool started = false;
        engine.StartWithDefaults(false).Subscribe(_ => { }, () => started = true);
        for (int i = 0; i < 200 && !(started && engine.OutputState.HasValue && engine.OutputState.Value.Running); i++)
        {
            Thread.Sleep(5);
            EngineLoop.Step();
        }
        Assert.True(started);
        return engine;
    }

    // Job: the tuner screen reads the state: the strings it tunes, and (from the silent input) no
    // string heard, no wrong string, an empty history of readings.
    [Fact]
    public void TunerStateListsTheStringsAndHearsNothingFromTheSilentInput()
    {
        var feeder = new MicSignalFeeder(AudioEngine.EnsureInstance());
        using (var tuner = new Tuner(feeder, 36, 70))
        {
            var strings = new[] { 82.41f, 110f, 146.83f, 196f, 246.94f, 329.63f };
            tuner.SetTuningNotes(strings);
            tuner.SetMode(-1);

            Tuner.IState seen = null;
            tuner.UpdateFromState(state => seen = state);

            Assert.Equal(6, seen.NumberOfTuningNotes);
            Assert.Equal(strings, seen.NoteFrequencies);
            Assert.Null(seen.CurrentNote);
            Assert.False(seen.CanHearANote);
            Assert.Null(seen.PossibleWrongStringId);
            Assert.All(seen.TuningOutputs, reading => Assert.Equal(float.MinValue, reading));
        }
    }

    // Rule: tuning mode keeps the microphone recording; ending it (or disposing the tuner) releases it.
    [Fact]
    public void TuningModeHoldsTheMicrophoneUntilItEnds()
    {
        var feeder = new MicSignalFeeder(StartedEngine());
        var tuner = new Tuner(feeder, 36, 70);

        tuner.SetListening(true);
        Assert.True(feeder.IsRecording());
        tuner.SetListening(false);
        Assert.False(feeder.IsRecording());

        tuner.SetListening(true);
        tuner.Dispose();
        Assert.False(feeder.IsRecording());
    }

    // Rule: the input page names the first port; USB and Bluetooth ports read as such, no port as "Unknown".
    [Fact]
    public void InputPageNamesTheFirstPort()
    {
        Assert.Equal("USB input", AudioInputDevice.FirstInputPortName(new System.Collections.Generic.List<PlatformAudioManager.InputPortType> { PlatformAudioManager.InputPortType.USBAudio, PlatformAudioManager.InputPortType.BuiltInMic }));
        Assert.Equal("Bluetooth", AudioInputDevice.FirstInputPortName(new System.Collections.Generic.List<PlatformAudioManager.InputPortType> { PlatformAudioManager.InputPortType.BluetoothHFP }));
        Assert.Equal("Unknown", AudioInputDevice.FirstInputPortName(null));
    }
}
