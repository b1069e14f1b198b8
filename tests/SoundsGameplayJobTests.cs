using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The sounds during a song as a user reaches them: the guitar's mixer and the practice metronome, and the
// troubleshooting the gameplay status notifier leads to when the game can't hear the player. The game is started as the
// Player starts it, the user's input goes through the Player's commands, the game's server stand-in runs in-process on
// a free port, and the input device plays the WAV made for the job's steps (Player/steps/), or nothing.
[Collection("Engine")]
public class SoundsGameplayJobTests : JobRun
{
    public override void Dispose()
    {
        base.Dispose();
        unsetenv("PRIVAREN_AUDIO_ROUTE");
    }

    // Starts the game (the guitar's cable on the headset jack when asked), signs in an onboarded guitarist and starts
    // "Open A" from the Songs tab, the input playing the WAV given (none: silence).
    void PlayOpenA(string wav, bool cable)
    {
        if (cable) setenv("PRIVAREN_AUDIO_ROUTE", "WiredHeadsetWithMic", 1);
        Onboarded("kim");
        Start(wav);
        Do(LogIn("kim", frames: 10));
        FramesUntil(() => MenuPage<MenuBar>.Visible.Value);
        CloseNews();
        OpenSong("Open A");
        // The notifier takes the input as silent when nothing was heard for 4 s (since the start, at first).
        FramesUntil(() => Time.realtimeSinceStartup > 4f);
        Do("frames 10\npress SongOverview.OnPlayClicked");
        FramesUntil(() => MainGameplayController.Instance.IsPlaying(), 20);
    }

    // Job: a guitarist with the cable in the headset jack pauses the song and opens the mixer: back from the first preset
    // stays on it; the name follows the next preset, the one after and back; the preset's gain and volume knobs; the
    // amp's volume follows.
    [Fact]
    public void TheGuitarsMixerSwitchesPresetsAndSetsTheAmpsGainAndVolume()
    {
        PlayOpenA("play-guitar-open-a.wav", cable: true);
        List<string> screens = Texts("press MainGameplayController.TogglePause\nframes 10\nscreen\npress PauseMenuPage.OnMixerButtonPressed\nframes 20\n" +
            "press MixerMenuPage.PreviousPresetButtonClick\nframes 5\nscreen\npress MixerMenuPage.NextPresetButtonClick\nframes 5\nscreen\n" +
            "press MixerMenuPage.NextPresetButtonClick\nframes 5\nscreen\npress MixerMenuPage.PreviousPresetButtonClick\nframes 5\n" +
            "slide MixerMenuPage.GainSlider 0.8\nslide MixerMenuPage.VolumeSlider 0.5\nframes 10\nscreen");
        MixerConfiguration mixer = MixerController.Instance.Configuration;

        Assert.Contains("    MixerButton: active\n", screens[0]);
        Assert.Contains("    MixerInstrumentLabel: text \"Clean\"\n", screens[1]);
        Assert.Contains("    MixerInstrumentLabel: text \"Pop Amp\"\n", screens[2]);
        Assert.Contains("    MixerInstrumentLabel: text \"Rock Amp\"\n", screens[3]);
        Assert.Contains("    MixerInstrumentLabel: text \"Pop Amp\"\n", screens[4]);
        Assert.Contains("    PreviousPresetButton: button active\n", screens[4]);
        Assert.Equal(PresetEnum.CleanTube, mixer.EffectPresetController.CurrentPresetEnum);
        Assert.Equal((0.8f, 0.5f), (mixer.EffectPresetController.CurrentPreset.RelativeGain, mixer.EffectPresetController.CurrentPreset.RelativeVolume));
        Assert.InRange(AudioEffectsManager.Volume, 0.01f, 3f);

        // The low-pass knob halfway: the preset's low-pass (2500 to 6000 Hz) follows it.
        Texts("slide MixerMenuPage.LpFreqSlider 0.5\nframes 5");
        object lowpass = typeof(AmpPreset).GetField("lowpass", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mixer.EffectPresetController.CurrentPreset);
        Assert.Equal(4250f, (float)lowpass.GetType().GetProperty("CurrentValue").GetValue(lowpass), 1);
    }

    // Job: practice mode's metronome switched on (its toggle, "METRONOME"): once the song plays on, the metronome track
    // plays and clicks on the beats.
    [Fact]
    public void ThePracticeMetronomeClicksOnTheBeatsOnceSwitchedOn()
    {
        PlayOpenA("play-guitar-open-a.wav", cable: false);
        Do("press MainGameplayController.TogglePause\nframes 10\npress PauseMenuPage.EnablePracticeMode\nframes 20");
        IMidiPlayer metronome = MainGameplayController.Instance.TrackSynthesizers.GetMetronomeTrackSynthesizer();
        Assert.False(metronome.DoPlay);
        List<string> screens = Texts("press ios7Toggle[METRONOME].OnClick\nscreen\npress MainGameplayController.TogglePause\nframes 90");

        Assert.Contains("    toggleLabel: label \"METRONOME\"\n", screens[0]);
        Assert.True(metronome.DoPlay);
        Assert.NotNull(typeof(GPMetronomePlayer).GetField("clickSynth", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(metronome));
    }

    // Job: the microphone hears nothing while the guitarist plays: the gameplay status notifier says so during the song,
    // the end screen suggests troubleshooting, and its page asks what guitar it is and, for an electric one, shows the
    // hints for a quiet electric guitar.
    [Fact]
    public void WhenTheGameCantHearThePlayerTheSongEndLeadsToTroubleshooting()
    {
        PlayOpenA(null, cable: false);
        FramesUntil(() => GameplayStatusNotifierUI.LastNotification == GameplayStatusNotifierUI.GamplayStatus.CannotHear, 20);
        List<string> during = Texts("screen");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost(), 40);
        Do("frames 20\npress SongEndSuggestionManager.NextActionClicked\nframes 20\nkey Escape\nframes 20");
        Assert.True(MenuPage<TroubleshootInputMenu>.IsTopmost());
        List<string> screens = Texts("screen\npress TroubleshootInputMenu.SetElectric\nframes 10\nscreen");

        Assert.Contains("  GameplayStatusNotifierUI (scene object)\n    shows: \"Privaren can't hear you play.\"\n    shows: \"Troubleshoot\"\n", during[0]);
        Assert.Contains("    shows: \"What kind of guitar are you using right now?\"\n", screens[0]);
        Assert.Contains("      PlayChordOrNoteLabel: text \"Strum your guitar to see if we can hear you.\"\n", screens[0]);
        Assert.Contains("      AdjustGuitarVolume: active\n", screens[1]);
        Assert.Contains("      MicrophoneCovered: not active\n", screens[1]);
        Assert.Equal(TroubleshootInstrumentType.Electric, MenuPage<TroubleshootInputMenu>.Instance.instrumentType);
    }

    // Rule: a clipped input (sounds-clipping.wav, the A string hard-clipped) is "too loud", not "can't hear": the
    // notifier's pop-up says so and its button pauses the song and opens the clipping troubleshooting.
    [Fact]
    public void AClippedInputLeadsToTheClippingTroubleshooting()
    {
        PlayOpenA("sounds-clipping.wav", cable: false);
        FramesUntil(() => GameplayStatusNotifierUI.LastNotification != GameplayStatusNotifierUI.GamplayStatus.None, 20);
        List<string> during = Texts("screen\npress GameplayStatusNotifierUI.OnPopupButtonPress\nframes 10");

        Assert.Equal(GameplayStatusNotifierUI.GamplayStatus.ClippingSignal, GameplayStatusNotifierUI.LastNotification);
        Assert.Contains("    shows: \"Privaren has detected too loud sound.\"\n", during[0]);
        Assert.False(MainGameplayController.Instance.IsPlaying());
        Assert.True(MenuPage<TroubleshootClippingMenu>.Visible.Value);
        Assert.Null(MenuPage<TroubleshootInputMenu>.Instance);

        // An acoustic guitar, the type the page starts on: its hints are built all the same.
        List<string> acoustic = Texts("frames 20\nkey Escape\nframes 20\npress TroubleshootClippingMenu.SetAcoustic\nframes 10\nscreen");
        Assert.Contains("      PlayingLoud: active\n      HighInput: not active\n", acoustic[0]);
        Assert.Contains("      HighInputGuitarAdapter: not active\n", acoustic[0]);
        Assert.Contains("    shows: \"Acoustic\"\n", acoustic[0]);
    }

    // Rule: this phone build offers the mixer only with an external input; on the speaker's route (the built-in
    // microphone) there is none, with the guitar's cable on the headset jack there is.
    [Fact]
    public void OnlyAnExternalInputGetsTheMixer()
    {
        Start();
        Do("frames 20");
        bool builtIn = MixerController.MobileDeviceHasExternalInput();
        EngineLoop.Reset();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        setenv("PRIVAREN_AUDIO_ROUTE", "WiredHeadsetWithMic", 1);
        Start();
        Do("frames 20");

        Assert.True(PlatformDefines.Mobile);
        Assert.False(builtIn);
        Assert.True(MixerController.MobileDeviceHasExternalInput());
    }
}
