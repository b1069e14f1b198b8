using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Xunit;

// The tuner as a user reaches it: the Player's start chain (the tuner page's prefab parts) and input, the game's server
// stand-in in-process (the onboarding's tuning tutorial comes from its CDN files), and the input device playing the
// WAV made for the tuner's steps (Player/steps/tuner-open-a-sharp.wav: the A string 16 cents sharp).
[Collection("Engine")]
public class TunerJobTests : JobRun
{
    public TunerJobTests()
    {
        LatencyMeasurement.Suppress = false;
        // The voice-overs are cached for the process: one an earlier test left downloading from its server, gone now,
        // would keep the tutorial's loading screen up.
        VoiceOverPlayer.Unload(new[] { VoiceoverType.NewbieRightString, VoiceoverType.NewbieTuneComplete, VoiceoverType.TuningExperienced });
        Start("tuner-open-a-sharp.wav");
    }

    // Job: a new guitarist signs up, chooses to tune now and plays the A string where the tuning tutorial asks for
    // the low E: the tuner (the tutorial's page beside it) shows the low E with the needle five semitones sharp, the
    // wrong string. Back on the skip page keeps tuning; skip ends the tutorial and the onboarding goes on to the
    // skill test.
    [Fact]
    public void TheTuningTutorialShowsTheWrongStringAndSkippingGoesOnWithTheOnboarding()
    {
        SignUpOnPages("bob", "secret12", "Guitar");
        Texts("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 5\npress TunerIntroMenuPage.OnContinueClicked");
        FramesUntil(() => MenuPage<TuningTutorialMenuPage>.IsTopmost());
        List<string> screens = Texts(@"
frames 60
screen
press TuningTutorialMenuPage.OnSkipPressed
key Escape
frames 5
screen
press TuningTutorialMenuPage.OnSkipPressed
press SkipTuningMenuPage.OnSkipClicked
frames 60
screen");

        Assert.StartsWith("  TuningTutorialMenuPage\n    shows: \"Play the thickest string, low E,", screens[0]);
        Assert.Contains("  TunerMenuPage\n", screens[0]);
        Assert.Contains("      letterDisplay: text \"E\"\n", screens[0]);
        Assert.Contains("      needleCents: text \"+5", screens[0]);
        Assert.Contains("      labelHigh: text \"\"\n", screens[0]);
        Assert.StartsWith("  TuningTutorialMenuPage\n", screens[1]);
        Assert.StartsWith("  GetReadyMenuPage\n", screens[2]);
        Assert.DoesNotContain("TunerMenuPage", screens[2]);
    }

    // Rule: where the tuning tutorial's data can't be downloaded, the tutorial ends and the tuner page opens for the
    // onboarding alone.
    [Fact]
    public void TheTuningTutorialEndsToTheTunerWhenItsDataFailsToDownload()
    {
        server.Store.CdnFiles.Remove("onboarding/tuningTutorials.json");
        SignUpOnPages("bob", "secret12", "Guitar");
        Texts("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 5\npress TunerIntroMenuPage.OnContinueClicked");
        FramesUntil(() => MenuPage<TunerMenuPage>.IsTopmost());

        Assert.Null(MenuPage<TuningTutorialMenuPage>.Instance);
        NoException();
    }

    // Rule: the string asked for, reported in tune again while a voice-over still plays, moves the tutorial on by one
    // string only: it asks for the A string next, and not for the D string.
    [Fact]
    public void TheTuningTutorialGoesOnOneStringForRepeatedTunesDuringAVoiceOver()
    {
        SignUpOnPages("bob", "secret12", "Guitar");
        Texts("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 5\npress TunerIntroMenuPage.OnContinueClicked");
        FramesUntil(() => MenuPage<TuningTutorialMenuPage>.IsTopmost());
        Texts("frames 60");
        VoiceOverPlayer.Play("tuneGuitarString1");
        Assert.True(VoiceOverPlayer.IsAnyPlaying());
        System.Reflection.FieldInfo tuned = typeof(TunerHistory).GetField("OnTunedString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        ((TunerHistory.OnTunedStringHandler)tuned.GetValue(null))?.Invoke(0, true);
        ((TunerHistory.OnTunedStringHandler)tuned.GetValue(null))?.Invoke(0, true);
        List<string> screens = Texts("frames 30\nscreen");

        Assert.Contains("    shows: \"Now the A string, the next one down.\"\n", screens[0]);
        Assert.DoesNotContain("Now the D string", screens[0]);
    }

    // Rule: the tuner page as the home's tuner button opens it (once the microphone is allowed) listens in automatic
    // mode: it names the string nearest what it hears, the A, and shows it sharp (the offset in tens of cents, rounded
    // up; the label for sharp).
    [Fact]
    public void TheTunerPageNamesTheAStringAndShowsItSharp()
    {
        EngineLoop.Run(30);
        TunerMenuPage.Show("Home", null);
        List<string> screens = Texts("frames 40\nscreen");

        Assert.StartsWith("  TunerMenuPage\n    TunerHistory:\n", screens[0]);
        Assert.Contains("      letterDisplay: text \"A\"\n", screens[0]);
        Assert.Contains("      needleCents: text \"+2\"\n", screens[0]);
        Assert.Contains("      labelHigh: text \"\"\n", screens[0]);
        Assert.Contains("      labelLow: text \"\" (not active)\n", screens[0]);
        Assert.Contains("      displayTitle: text \"STANDARD TUNING\"\n", screens[0]);
    }

    // Job: the tuner page's audio set-up button opens the audio set-up page with the input device row, the engine's
    // buffer size and the calibration row; closing it (back) first asks for a latency calibration (this build is the
    // Android one), with the device's speaker at a volume it can measure at: the calibrate button is up.
    [Fact]
    public void TheAudioSetUpShowsTheDevicesAndClosingAsksForACalibration()
    {
        EngineLoop.Run(30);
        // A latency an earlier test stored for this device (PlayerPrefs are kept on disk) would spare the calibration.
        PlayerPrefs.DeleteKey(LatencyKey());
        TunerMenuPage.Show("Home", null);
        List<string> screens = Texts("frames 5\npress TunerMenuPage.OpenAudioSetup\nframes 20\nscreen\nkey Escape\nframes 80\nscreen");

        Assert.StartsWith("  AudioSetupMenuPage\n    AudioSetup:\n", screens[0]);
        Assert.Contains("      inputDeviceObject: active\n", screens[0]);
        Assert.Contains("      bufferSizeLabel: text \"256\"\n", screens[0]);
        Assert.Contains("      calibration: active\n", screens[0]);
        Assert.StartsWith("  AudioCalibration\n    Message: text \"Please press the button below.\"\n    CalibrateButton: button active\n", screens[1]);
    }

    // Rule: a voice-over paused (as the pause menu pauses a lesson's) has not ended: its end comes once it is resumed
    // and has played out (the server stand-in's voice-overs last a tenth of a second).
    [Fact]
    public void APausedVoiceOverEndsOnlyAfterItIsResumed()
    {
        FramesUntil(() => AudioEngine.Instance != null && AudioEngine.Instance.OutputState.HasValue && AudioEngine.Instance.OutputState.Value.Running);
        bool loaded = false, ended = false;
        VoiceOverPlayer.LoadKeys(new[] { "pausedVoiceOver" }).Subscribe(_ => loaded = true);
        FramesUntil(() => loaded);
        VoiceOverPlayer.Play("pausedVoiceOver", () => ended = true);
        VoiceOverPlayer.Pause("pausedVoiceOver");
        Texts("frames 30");
        Assert.False(ended);
        VoiceOverPlayer.Resume("pausedVoiceOver");
        FramesUntil(() => ended);
        VoiceOverPlayer.UnloadKeys(new[] { "pausedVoiceOver" });
    }
}
