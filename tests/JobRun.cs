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

// A job as a user runs it: the game's server stand-in (stubs/GameServer) in-process on a free port with the game
// pointed at it, the game started as the Player starts it, the user's input through the Player's commands
// (Player.InputCommands); the engine, the devices and the sign-in kept on this device reset after each test.
public abstract class JobRun : IDisposable
{
    protected readonly GameServer.Server server;
    protected readonly List<string> output = new List<string>();
    protected Player.InputCommands input;
    // What the game logged to the error stream during the test (errors and exceptions), kept beside the console.
    protected readonly StringWriter errors = new StringWriter();
    readonly TextWriter console = Console.Error;

    [DllImport("libc")] protected static extern int setenv(string name, string value, int overwrite);
    [DllImport("libc")] protected static extern int unsetenv(string name);

    protected JobRun()
    {
        Console.SetError(errors);
        EngineLoop.Reset();
        Forget();
        // What the game keeps for the process, which a fresh launch has not: an earlier test's songs (linked to its
        // server, gone), its account's activity, the Songs tab's page, the instrument an earlier account chose and an
        // onboarding or a mini game left half done.
        SongDataCache.Clear();
        ProfileActivityRepository.Reset();
        SongMenuPage.CurrentPage = SongPageType.Home;
        ExerciseDataLoader.ClearExerciseCache();
        typeof(OnboardingManager).GetProperty("InOnboardingMode").SetValue(null, false);
        typeof(ProfileManager).GetProperty("CurrentInstrument").SetValue(null, default(Instrument));
        // The daily goal's logs, read for the day by an earlier test's account.
        ((System.Collections.IDictionary)typeof(DailyGoalManager).GetField("logs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        MiniGameMain.GameplayGame = false;
        MiniGameMain.gameType = 0;
        // Each page type's shown flag (a static of MenuPage<T>), left on by a page open when an earlier test ended.
        foreach (Type page in typeof(MenuPage).Assembly.GetTypes().Where(t => !t.IsAbstract && !t.ContainsGenericParameters))
            for (Type b = page.BaseType; b != null; b = b.BaseType)
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(MenuPage<>))
                    ((UniRx.BehaviorSubject<bool>)b.GetField("visible", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).OnNext(false);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server = new GameServer.Server(GameServer.Store.Load(Path.Combine(AppContext.BaseDirectory, "data")), "http://127.0.0.1:" + port);
        server.Start();
        Player.StartChain.SetApiAddress(server.Address);
        // The game reads the settings once a process, which an earlier test may have done: point them here again.
        ApiAddresses.ApiAddress = ApiAddresses.CloudFrontBaseUrl = PrivarenSettings.ApiAddress = server.Address;
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
        server.Dispose();
        Forget();
        // The song data the game keeps for the process: this test's songs link to its server, gone now.
        SongDataCache.Clear();
        ExerciseDataLoader.ClearExerciseCache();
        unsetenv("PRIVAREN_INPUT_WAV");
        unsetenv("PRIVAREN_MIDI_INPUT");
        if (MidiInputFeeder.Instance != null) MidiInputFeeder.Instance.Dispose();
        if (AudioEngine.Instance != null) AudioEngine.Instance.Dispose();
        // The onboarding's answers and the task and mission the player was on (a task page outside a mission leaves
        // its task there) are kept for the process: the next test's start anew.
        ForgetOnboarding();
        MissionManager.CurrentTask = null;
        MissionManager.CurrentMission = null;
        Console.SetError(console);
        console.Write(errors);
    }

    // No exception logged since the test began (the engine logs one thrown in a handler, a frame or a coroutine).
    protected void NoException()
    {
        Assert.DoesNotContain("Exception", errors.ToString());
    }

    // No sign-in kept from an earlier run.
    protected static void Forget()
    {
        PlayerPrefs.DeleteKey("oauth_access_token");
        BestHTTP.Cookies.CookieJar.Clear();
    }

    // The onboarding keeps its answers for the process (a static of OnboardingManager) and in the kept preferences.
    protected static void ForgetOnboarding()
    {
        typeof(OnboardingManager).GetField("m_PretestResults", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        OnboardingState.ClearState();
    }

    // The key under which this device keeps the latency measured for it (PlayerPrefs are kept on disk).
    protected static string LatencyKey()
    {
        return (string)typeof(LatencyMeasurement).GetMethod("GetKeyForSettings", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { AudioEngine.Instance });
    }

    // An account that has chosen the instrument (the guitar unless told) and finished its onboarding.
    protected GameServer.User Onboarded(string username, string password = "secret", string email = null, string instrument = "guitar")
    {
        GameServer.User user = server.Store.AddUser(email ?? username + "@example.com", username, password);
        user.LastInstrument = instrument;
        user.Onboarded.Add(instrument);
        return user;
    }

    // The steps that log the account in from the start page and run the frames given.
    protected static string LogIn(string name, string password = "secret", int frames = 100)
    {
        return "frames 20\npress AuthStartUpMenuPage.OnLogInButtonClick\ntype AuthLogInMenuPage.InputEmailUsername " + name +
               "\ntype AuthLogInMenuPage.InputPassword " + password + "\npress AuthLogInMenuPage.OnLogInButtonClicked\nframes " + frames + "\n";
    }

    // Signs a new account up through the sign-up pages and chooses the instrument (no notifications): the page that
    // asks for the skill level.
    protected void SignUpOnPages(string name, string password, string instrument)
    {
        SignUpAndChoose(name, password, instrument);
        // The question whether to send notifications (asked once a process): no thanks.
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost() || MenuPage<OnboardingSkillsMenuPage>.IsTopmost());
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Texts("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<OnboardingSkillsMenuPage>.IsTopmost());
    }

    // Signs a new account up through the sign-up pages and chooses the instrument.
    protected void SignUpAndChoose(string name, string password, string instrument)
    {
        Texts("frames 20\npress AuthStartUpMenuPage.OnCreateAccountButtonClick\ntype AuthSignUpMenuPage.EmailInput " + name + "@example.com\n"
            + "press AuthSignUpMenuPage.OnEmailEntered\ntype AuthSignUpMenuPage.PasswordInput " + password + "\npress AuthSignUpMenuPage.OnPasswordEntered\n"
            + "type AuthSignUpMenuPage.UsernameInput " + name + "\npress AuthSignUpMenuPage.OnUsernameEntered");
        FramesUntil(() => MenuPage<OnboardingInstrumentMenuPage>.IsTopmost());
        Texts("press OnboardingInstrumentMenuPage.SetInstrument " + instrument);
    }

    // Signs a new account up on the pages with the instrument (no notifications; not the guitar, which asks the skill
    // level) and waits for the course map under the menu bar, the news page closed.
    protected void SignUpToCourseMap(string name, string instrument)
    {
        SignUpAndChoose(name, "secret12", instrument);
        Texts("frames 20");
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Texts("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<SyllabusMenuPage>.IsTopmost() || MenuPage<NewsMenuPage>.IsTopmost(), 80);
        Texts("frames 20");
        if (MenuPage<NewsMenuPage>.IsTopmost()) Texts("key Escape\nframes 5");
    }

    // What's new opens after the sign-in unless it was seen in an earlier run: the back button closes it.
    protected void CloseNews()
    {
        if (MenuPage<NewsMenuPage>.Instance != null && MenuPage<NewsMenuPage>.Instance.gameObject.activeInHierarchy)
            input.Do("key Escape");
    }

    // Opens the song of the Songs tab's "Start here" collection (its tour declined) to its overview page, the device
    // taken for a fast one. A latency an earlier run measured for this device (PlayerPrefs are kept on disk) would make
    // it a slow device, whose mixer is off ("Amp disabled").
    protected void OpenSong(string song)
    {
        PlayerPrefs.DeleteKey(LatencyKey());
        LatencyManager.AudioSettingsChanged();
        Do("press TopMenuButton[Songs].OnClicked\nframes 30");
        if (MenuPage<SongsGuideMenuPage>.Visible.Value) Do("press SongsGuideMenuPage.HandleNoTourClick\nframes 20");
        Do("press CollectionGridItem[Start here].button");
        FramesUntil(() => MenuPage<CollectionMenuPage>.IsTopmost(), 30);
        Do("frames 20\npress ContentListRow[" + song + "].OnPlaySelected");
        FramesUntil(() => MenuPage<SongOverviewMenuPage>.IsTopmost(), 30);
    }

    // The payment page filled in with a card number its check takes, and the purchase sent.
    protected const string Payment = @"
type AndroidPaymentUI.FullNameInput Ann Lee
type AndroidPaymentUI.CardNumberInput 4111 1111 1111 1111
type AndroidPaymentUI.ExpirationMonthInput 12
type AndroidPaymentUI.ExpirationYearInput 2030
type AndroidPaymentUI.CvcInput 123
press AndroidPaymentUI.OnPurchaseClicked
frames 60
screen";

    // Starts the game as the Player does, with the input device playing the WAV of Player/steps/ (none: silence) and a
    // MIDI device the MIDI file (none: no device); the input goes to it from here on.
    protected void Start(string wav = null, string midi = null)
    {
        if (wav != null) setenv("PRIVAREN_INPUT_WAV", StepsFile(wav), 1);
        if (midi != null) setenv("PRIVAREN_MIDI_INPUT", StepsFile(midi), 1);
        output.Clear();
        Player.StartChain.Start(_ => { });
        input = new Player.InputCommands(output.Add);
    }

    protected static string StepsFile(string name, [CallerFilePath] string here = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "Player", "steps", name));
    }

    protected void Do(string steps)
    {
        foreach (string line in steps.Split('\n')) Assert.True(input.Do(line));
    }

    // Starts the game and runs the steps; the screens they print, each a list of lines.
    protected List<List<string>> Run(string steps)
    {
        Start();
        Do(steps);
        return Screens();
    }

    // Starts the game, logs the account in (what's new closed) and runs the steps; the screens they print.
    protected List<List<string>> Run(string name, string steps)
    {
        Start();
        Do(LogIn(name));
        CloseNews();
        Do(steps);
        return Screens();
    }

    // The screens printed since the start, each a list of lines.
    protected List<List<string>> Screens()
    {
        var screens = new List<List<string>>();
        foreach (string line in output)
        {
            if (line == "> screen") screens.Add(new List<string>());
            else if (line.StartsWith("> ")) screens.Add(null);
            else if (screens.Count > 0 && screens[screens.Count - 1] != null) screens[screens.Count - 1].Add(line);
        }
        return screens.Where(s => s != null).ToList();
    }

    // Runs the steps in the started game; the screens they print, each one text, with what later steps answered after it.
    protected List<string> Texts(string steps)
    {
        output.Clear();
        Do(steps);
        var screens = new List<string>();
        foreach (string line in output)
            if (line == "> screen") screens.Add("");
            else if (!line.StartsWith("> ") && !line.StartsWith("screen at frame") && screens.Count > 0) screens[screens.Count - 1] += line + "\n";
        return screens;
    }

    // Runs frames, ten at a time, until the condition holds (the network and the devices take their time).
    protected void FramesUntil(Func<bool> up, int tens = 60)
    {
        for (int i = 0; i < tens && !up(); i++) input.Do("frames 10");
        if (!up()) input.Do("screen");
        Assert.True(up(), string.Join("\n", output.Where(l => l != "> frames 10")));
    }

    // The topmost page of MenuManager's stack.
    protected static string Top(List<string> screen)
    {
        return screen.First(l => l.StartsWith("  ") && !l.StartsWith("    ") && !l.Contains("not in MenuManager's stack")).Trim();
    }
}
