using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Audio set-up, troubleshooting, sounds and MIDI as a user reaches them: the game started as the Player starts it, the
// user's input through the Player's commands, the game's server stand-in in-process on a free port, and the input
// device playing the WAV made for the job's steps (Player/steps/).
[Collection("Engine")]
public class SoundsJobTests : JobRun
{
    public SoundsJobTests()
    {
        LatencyMeasurement.Suppress = false;
        ForgetOnboarding();
    }

    // Signs in a guitarist who has done the onboarding: the home screen.
    void SignIn()
    {
        Onboarded("cal", "secret12");
        Texts(LogIn("cal@example.com", "secret12", 0));
        FramesUntil(() => MenuPage<MenuBar>.Visible.Value);
    }

    // Job: the home's tuner button asks for a latency calibration first (this build is the Android one). The game plays
    // its sine sweep and records the microphone: the input (calibration-sweep.wav) brings each sweep back 1.1 s later,
    // which the 1-s recordings are too short to hear (0 ms, discarded) and the 2-s ones hear; two agree, the latency is
    // kept for this device and the tuner opens.
    [Fact]
    public void TheLatencyCalibrationHearsTheSweepComeBackAndOpensTheTuner()
    {
        Start("calibration-sweep.wav");
        SignIn();
        // A latency an earlier run stored for this device (PlayerPrefs are kept on disk) would spare the calibration.
        PlayerPrefs.DeleteKey(LatencyKey());
        List<string> screens = Texts("press MenuBar.ShowTuner\nframes 30\nscreen\npress AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<TunerMenuPage>.Visible.Value, 200);

        Assert.Contains("  AudioCalibration\n    Message: text \"Please press the button below.\"\n    CalibrateButton: button active\n", screens[0]);
        TimeSpan? latency = LatencyMeasurement.GetLatencyForSettings(AudioEngine.Instance);
        Assert.NotNull(latency);
        Assert.InRange(latency.Value.TotalMilliseconds, 1000, 1250);
    }

    // Job: a new pianist with a MIDI keyboard: the game finds the MIDI device (midi-c-major.mid), so the piano set-up
    // question answers itself (MIDI) and the notation choice comes next; MIDI players then go on without the
    // computer-keyboard page, to the skill test.
    [Fact]
    public void APianistsMidiKeyboardIsFoundAndTakenAsTheInput()
    {
        Start(midi: "midi-c-major.mid");
        SignUpOnPages("kim", "secret", "Piano");
        List<string> screens = Texts("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 20\nscreen\npress PianoNotationMenuPage.OnStandardNotationSelected");
        FramesUntil(() => MenuPage<GetReadyMenuPage>.IsTopmost());
        screens.AddRange(Texts("screen"));

        Assert.StartsWith("  PianoNotationMenuPage\n", screens[0]);
        Assert.DoesNotContain("WhatIsYourPianoSetupScreen", screens[0]);
        Assert.Contains("    SkillText: text \"LEAD SKILLS\"\n", screens[1]);
        Assert.DoesNotContain("ComputerKeyboardMenuPage", screens[1]);
    }

    // Rule: the diagnostic page (opened by the other version's no-internet pop-up only) checks the Internet against the
    // sites its setting names (this machine's server stand-in), then the game's server: all fine. With the server gone,
    // a retry can't reach the Internet and offers to retry again.
    [Fact]
    public void TheDiagnosticPageChecksTheSitesAndTheServer()
    {
        Start();
        EngineLoop.Run(30);
        DiagnosticMenuPage.Show();
        FramesUntil(() => MenuPage<DiagnosticMenuPage>.Instance.ContinueButton.gameObject.activeSelf, 30);
        List<string> screens = Texts("screen");
        server.Dispose();
        Texts("press DiagnosticMenuPage.Retry");
        FramesUntil(() => MenuPage<DiagnosticMenuPage>.Instance.RetryButton.activeSelf);
        screens.AddRange(Texts("screen"));

        Assert.StartsWith("  DiagnosticMenuPage\n", screens[0]);
        Assert.Contains("    Description: text \"Everything seems fine now. You can continue using Privaren.\"\n", screens[0]);
        Assert.Contains("    ContinueButton: button active\n", screens[0]);
        Assert.Contains("    Description: text \"Can't connect to the Internet. Please check your network settings and try again.\"\n", screens[1]);
        Assert.Contains("    RetryButton: active\n", screens[1]);
    }
}
