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

// The tuner as a user reaches it: the Player's start chain (the tuner page's prefab parts) and input, the game's server
// stand-in in-process (the onboarding's tuning tutorial comes from its CDN files), and the input device playing the
// WAV made for the tuner's steps (Player/steps/tuner-open-a-sharp.wav: the A string 16 cents sharp).
[Collection("Engine")]
public class TunerJobTests : IDisposable
{
    readonly GameServer.Server server;
    readonly List<string> output = new List<string>();
    readonly Player.InputCommands input;

    [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] static extern int unsetenv(string name);

    public TunerJobTests()
    {
        EngineLoop.Reset();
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
        setenv("PRIVAREN_INPUT_WAV", StepsFile("tuner-open-a-sharp.wav"), 1);
        PlayerPrefs.DeleteKey("oauth_access_token");
        LatencyMeasurement.Suppress = false;
        BestHTTP.Cookies.CookieJar.Clear();
        // The voice-overs are cached for the process: one an earlier test left downloading from its server, gone now,
        // would keep the tutorial's loading screen up.
        VoiceOverPlayer.Unload(new[] { VXOMTUe.NewbieRightString, VXOMTUe.NewbieTuneComplete, VXOMTUe.TuningExperienced });
        Player.StartChain.Start(_ => { });
        input = new Player.InputCommands(output.Add);
    }

    public void Dispose()
    {
        server.Dispose();
        BestHTTP.Cookies.CookieJar.Clear();
        EngineLoop.Reset();
        unsetenv("PRIVAREN_INPUT_WAV");
        if (MidiInputFeeder.Instance != null) MidiInputFeeder.Instance.Dispose();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        // The onboarding keeps its answers for the process (a static of OnboardingManager): the next test's starts anew.
        typeof(OnboardingManager).GetField("m_PretestResults", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        OnboardingState.ClearState();
    }

    static string StepsFile(string name, [CallerFilePath] string here = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "Player", "steps", name));
    }

    // Runs frames, ten at a time, until the page is up (the network and the tutorial's video take their time).
    void FramesUntil(Func<bool> up)
    {
        for (int i = 0; i < 60 && !up(); i++) input.Do("frames 10");
        Assert.True(up());
    }

    List<string> Run(string steps, bool keep = false)
    {
        if (!keep) output.Clear();
        foreach (string line in steps.Split('\n')) Assert.True(input.Do(line));
        var screens = new List<string>();
        foreach (string line in output)
            if (line == "> screen") screens.Add("");
            else if (!line.StartsWith("> ") && !line.StartsWith("screen at frame") && screens.Count > 0) screens[screens.Count - 1] += line + "\n";
        return screens;
    }

    // Job: a new guitarist signs up, chooses to tune now and plays the A string where the tuning tutorial asks for
    // the low E: the tuner (the tutorial's page beside it) shows the low E with the needle five semitones sharp, the
    // wrong string. Back on the skip page keeps tuning; skip ends the tutorial and the onboarding goes on to the
    // skill test.
    [Fact]
    public void TheTuningTutorialShowsTheWrongStringAndSkippingGoesOnWithTheOnboarding()
    {
        Run(@"
frames 20
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput bob@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret12
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput bob
press AuthSignUpMenuPage.OnUsernameEntered");
        FramesUntil(() => MenuPage<OnboardingInstrumentMenuPage>.IsTopmost());
        Run("press OnboardingInstrumentMenuPage.SetInstrument Guitar");
        // The question whether to send notifications (asked once a process): no thanks.
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost() || MenuPage<OnboardingSkillsMenuPage>.IsTopmost());
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Run("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<OnboardingSkillsMenuPage>.IsTopmost());
        Run("press OnboardingSkillsMenuPage.SetSkillLevel Beginner\nframes 5\npress TunerIntroMenuPage.OnContinueClicked");
        FramesUntil(() => MenuPage<TuningTutorialMenuPage>.IsTopmost());
        List<string> screens = Run(@"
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

    // Rule: the tuner page as the home's tuner button opens it (once the microphone is allowed) listens in automatic
    // mode: it names the string nearest what it hears, the A, and shows it sharp (the offset in tens of cents, rounded
    // up; the label for sharp).
    [Fact]
    public void TheTunerPageNamesTheAStringAndShowsItSharp()
    {
        EngineLoop.Run(30);
        TunerMenuPage.Show("Home", null);
        List<string> screens = Run("frames 40\nscreen");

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
        PlayerPrefs.DeleteKey((string)typeof(LatencyMeasurement).GetMethod("GetKeyForSettings", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { AudioEngine.Instance }));
        TunerMenuPage.Show("Home", null);
        List<string> screens = Run("frames 5\npress TunerMenuPage.OpenAudioSetup\nframes 20\nscreen\nkey Escape\nframes 80\nscreen");

        Assert.StartsWith("  AudioSetupMenuPage\n    AudioSetup:\n", screens[0]);
        Assert.Contains("      inputDeviceObject: active\n", screens[0]);
        Assert.Contains("      bufferSizeLabel: text \"256\"\n", screens[0]);
        Assert.Contains("      calibration: active\n", screens[0]);
        Assert.StartsWith("  AudioCalibration\n    Message: text \"Please press the button below.\"\n    CalibrateButton: button active\n", screens[1]);
    }
}
