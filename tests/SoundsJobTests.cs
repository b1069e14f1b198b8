using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

// Audio set-up, troubleshooting, sounds and MIDI as a user reaches them: the game started as the Player starts it, the
// user's input through the Player's commands, the game's server stand-in in-process on a free port, and the input
// device playing the WAV made for the job's steps (Player/steps/).
[Collection("Engine")]
public class SoundsJobTests : IDisposable
{
    readonly GameServer.Server server;
    readonly List<string> output = new List<string>();
    Player.InputCommands input;

    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    public SoundsJobTests()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteKey("oauth_access_token");
        BestHTTP.Cookies.CookieJar.Clear();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new GameServer.Server(GameServer.Store.Load(Path.Combine(AppContext.BaseDirectory, "data")), "http://127.0.0.1:" + port);
        server.Start();
        Player.StartChain.SetApiAddress(server.Address);
        // The game reads the settings once a process, which an earlier test may have done: point them here again.
        ApiAddresses.ApiAddress = server.Address;
        ApiAddresses.CloudFrontBaseUrl = server.Address;
        PrivarenSettings.ApiAddress = server.Address;
        LatencyMeasurement.Suppress = false;
        // The onboarding keeps its answers for the process (a static of OnboardingManager) and in the kept preferences.
        typeof(OnboardingManager).GetField("m_PretestResults", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        OnboardingState.ClearState();
    }

    public void Dispose()
    {
        server.Dispose();
        BestHTTP.Cookies.CookieJar.Clear();
        EngineLoop.Reset();
        unsetenv("PRIVAREN_INPUT_WAV");
        unsetenv("PRIVAREN_MIDI_INPUT");
        if (MidiInputFeeder.Instance != null) MidiInputFeeder.Instance.Dispose();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
    }

    static string StepsFile(string name, [CallerFilePath] string here = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "Player", "steps", name));
    }

    // Starts the game as the Player does, with the input device playing the WAV (none: silence) and a MIDI device
    // playing the MIDI file (none: no device).
    void Start(string wav = null, string midi = null)
    {
        if (wav != null) setenv("PRIVAREN_INPUT_WAV", StepsFile(wav), 1);
        if (midi != null) setenv("PRIVAREN_MIDI_INPUT", StepsFile(midi), 1);
        Player.StartChain.Start(_ => { });
        input = new Player.InputCommands(output.Add);
    }

    // Signs in a guitarist who has done the onboarding: the home screen.
    void SignIn()
    {
        GameServer.User user = server.Store.AddUser("cal@example.com", "cal", "secret12");
        user.LastInstrument = "guitar";
        user.Onboarded.Add("guitar");
        Run("frames 20\npress AuthStartUpMenuPage.OnLogInButtonClick\ntype AuthLogInMenuPage.InputEmailUsername cal@example.com\n" +
            "type AuthLogInMenuPage.InputPassword secret12\npress AuthLogInMenuPage.OnLogInButtonClicked");
        FramesUntil(() => MenuPage<MenuBar>.Visible.Value, 60);
    }

    // Runs frames, ten at a time, until the condition holds (at most the given tens).
    void FramesUntil(Func<bool> up, int tens)
    {
        for (int i = 0; i < tens && !up(); i++) input.Do("frames 10");
        if (!up()) input.Do("screen");
        Assert.True(up(), string.Join("\n", output.Where(l => l != "> frames 10")));
    }

    // Runs the steps; the screens they print, each one string.
    List<string> Run(string steps)
    {
        output.Clear();
        foreach (string line in steps.Split('\n')) Assert.True(input.Do(line));
        var screens = new List<string>();
        foreach (string line in output)
            if (line == "> screen") screens.Add("");
            else if (!line.StartsWith("> ") && !line.StartsWith("screen at frame") && screens.Count > 0) screens[screens.Count - 1] += line + "\n";
        return screens;
    }

    static string LatencyKey()
    {
        return (string)typeof(LatencyMeasurement).GetMethod("GetKeyForSettings", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { AudioEngine.Instance });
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
        List<string> screens = Run("press MenuBar.ShowTuner\nframes 30\nscreen\npress AudioCalibration.Calibrate");
        FramesUntil(() => MenuPage<TunerMenuPage>.Visible.Value, 200);

        Assert.Contains("  AudioCalibration\n    Message: text \"Please press the button below.\"\n    CalibrateButton: button active\n", screens[0]);
        TimeSpan? latency = LatencyMeasurement.GetLatencyForSettings(AudioEngine.Instance);
        Assert.NotNull(latency);
        Assert.InRange(latency.Value.TotalMilliseconds, 1000, 1250);
    }

    // Job: a new pianist with a MIDI keyboard: the game finds the MIDI device (midi-c-major.mid), so the piano set-up
    // question answers itself (MIDI) and the notation choice comes next; MIDI players then go on without the
    // computer-keyboard page, to the skill test (whose song the seed lacks).
    [Fact]
    public void APianistsMidiKeyboardIsFoundAndTakenAsTheInput()
    {
        Start(midi: "midi-c-major.mid");
        Run(@"
frames 20
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput kim@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput kim
press AuthSignUpMenuPage.OnUsernameEntered");
        FramesUntil(() => MenuPage<OnboardingInstrumentMenuPage>.IsTopmost(), 60);
        Run("press OnboardingInstrumentMenuPage.SetInstrument Piano");
        // The question whether to send notifications (asked once a process): no thanks.
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost() || MenuPage<OnboardingSkillsMenuPage>.IsTopmost(), 60);
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Run("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<OnboardingSkillsMenuPage>.IsTopmost(), 60);
        List<string> screens = Run("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 20\nscreen\npress PianoNotationMenuPage.OnStandardNotationSelected");
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost(), 60);
        screens.AddRange(Run("screen"));

        Assert.StartsWith("  PianoNotationMenuPage\n", screens[0]);
        Assert.DoesNotContain("WhatIsYourPianoSetupScreen", screens[0]);
        Assert.Contains("    title: text \"Privaren could not download the skill test song\"\n", screens[1]);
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
        List<string> screens = Run("screen");
        server.Dispose();
        Run("press DiagnosticMenuPage.Retry");
        FramesUntil(() => MenuPage<DiagnosticMenuPage>.Instance.RetryButton.activeSelf, 60);
        screens.AddRange(Run("screen"));

        Assert.StartsWith("  DiagnosticMenuPage\n", screens[0]);
        Assert.Contains("    Description: text \"Everything seems fine now. You can continue using Privaren.\"\n", screens[0]);
        Assert.Contains("    ContinueButton: button active\n", screens[0]);
        Assert.Contains("    Description: text \"Can't connect to the Internet. Please check your network settings and try again.\"\n", screens[1]);
        Assert.Contains("    RetryButton: active\n", screens[1]);
    }
}
