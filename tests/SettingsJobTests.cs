using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The settings and information pages, deep links, push notifications, analytics with the server's feature flags and
// A/B groups, and a tutorial script, as a user reaches them: the game started as the Player starts it, the input
// through the Player's commands, the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class SettingsJobTests : JobRun
{
    public SettingsJobTests() { ForgetPrompts(); }

    public override void Dispose()
    {
        base.Dispose();
        ForgetPrompts();
    }

    // The push prompts the device kept from earlier runs, shown this week.
    static void ForgetPrompts()
    {
        PlayerPrefs.DeleteKey("PushPermissionAskedCount");
        PlayerPrefs.DeleteKey("LastPushPermissionTime");
    }

    // Job: the settings: the game settings refuse an instrument the server has no syllabus for and clear the song
    // data cache; the credits list the team; the support page shows the version.
    [Fact]
    public void TheSettingsPagesShowWhatTheGameKeeps()
    {
        Onboarded("ann");
        List<List<string>> screens = Run(LogIn("ann", frames: 90) + @"
press TopMenuButton[Settings].OnClicked
press GameSettingsMenuPage.SelectInstrument Ukulele
frames 30
screen
key Escape
press GameSettingsMenuPage.ClearCache
frames 90
screen
press BottomMenuButton[Credits].OnClicked
screen
press BottomMenuButton[Support].OnClicked
screen");
        Assert.Equal("GenericErrorPopup", Top(screens[0]));
        Assert.Contains("    Message: text \"Could not change the instrument\"", screens[0]);
        Assert.Equal(Instrument.Guitar, ProfileManager.CurrentInstrument);
        Assert.Contains("    cacheStatusText: text \"Song data cache (0 B used)\"", screens[1]);
        Assert.Contains("    shows: \"Aaron Brightwell\"", screens[2]);
        Assert.Contains("    versionLabel: text \"Version 1.0.0 (LinuxPlayer)\"", screens[3]);
    }

    // Job: links handed to the game as the platform does: each opens its page; a song the server does not have opens
    // nothing, and a link no route knows is let be. A push notification the player opens takes the app to its link;
    // one without a link leaves the page as it is.
    [Fact]
    public void ALinkOrAPushOpensItsPage()
    {
        Onboarded("ann");
        List<List<string>> screens = Run(LogIn("ann", frames: 90) + @"
link privaren://collection/favorites
frames 30
screen
link privaren://song/0123456789abcdef01234567
frames 30
link https://example.com/somewhere
screen
push {""u"":{""id"":""n1"",""dl"":""privaren://settings/support""}}
frames 5
push {""title"":""Time to play""}
frames 5
screen");
        Assert.Equal("CollectionMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"This collection is empty\"", screens[0]);
        Assert.Equal("CollectionMenuPage", Top(screens[1]));
        Assert.Equal("SupportMenuPage", Top(screens[2]));
    }

    // Job: choosing the instrument asks for push notifications (the game's own prompt); agreed to, it sends the player
    // to the device settings, where notifications are off.
    [Fact]
    public void TheGameAsksForPushNotifications()
    {
        server.Store.AddUser("ann@example.com", "ann", "secret");
        List<List<string>> screens = Run(LogIn("ann", frames: 90) + @"
press OnboardingInstrumentMenuPage.SetInstrument Guitar
frames 10
screen
press GenericChoicePopup.OnButtonClicked 0
frames 30
screen");
        Assert.Contains("    title: text \"Notifications\"", screens[0]);
        Assert.Contains("    shows: \"Okay\"", screens[0]);
        Assert.Contains("    title: text \"Enable notifications\"", screens[1]);
        Assert.Contains("    shows: \"Take me there\"", screens[1]);
        Assert.Contains(AnalyticsService.LoggedEvents, e => e.Name == "Push Permission Asked" && (bool)e.Attributes["Granted"]);
    }

    // Rule: the prompt is shown at most twice in seven days, counted when shown; a week after the last period began
    // it may be shown again.
    [Fact]
    public void ThePushPromptIsShownTwiceAWeekAtMost()
    {
        Player.StartChain.Start(_ => { });
        EngineLoop.Run(20);
        Assert.True(PushNotificationPermissionPopup.CanShowPermissionPopup);
        PushNotificationPermissionPopup.ShowPermissionPopup(PushPermissionType.InstrumentReminder, PushPermissionSource.Any);
        PushNotificationPermissionPopup.ShowPermissionPopup(PushPermissionType.InstrumentReminder, PushPermissionSource.Any);
        PlayerDataStorage.LastPushPermissionTime = DateTime.Now.AddDays(-1);
        Assert.False(PushNotificationPermissionPopup.CanShowPermissionPopup);
        PlayerDataStorage.LastPushPermissionTime = DateTime.Now.AddDays(-8);
        Assert.True(PushNotificationPermissionPopup.CanShowPermissionPopup);
    }

    // Job: what the server stores for the account switches the game: a feature toggled for it shows the game settings'
    // note-duration row, and its A/B group goes with the sign-up event of its first log-in.
    [Fact]
    public void TheServersFeatureFlagsAndGroupReachTheGame()
    {
        GameServer.User ann = Onboarded("ann");
        ann.DisabledFeatures.Add("note_duration_visualisation_guitar");
        TextWriter console = Console.Out;
        var log = new StringWriter();
        List<List<string>> screens;
        Console.SetOut(log);
        try
        {
            screens = Run(LogIn("ann", frames: 90) + @"
press TopMenuButton[Settings].OnClicked
screen");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("    noteDurationVisualisationRow: active", screens[0]);
        Assert.Contains("Analytics: Sign Up group=" + ann.Group, log.ToString());
    }

    // Job: the server's announcement of changed terms reaches the account made: its notifications are fetched at the
    // sign-in (the fetch refused before it does not hold them back) and the terms open; a cancelled confirmation opens
    // them again, an agreed one marks the announcement read on the server.
    [Fact]
    public void ChangedTermsOpenAtSignInUntilAgreed()
    {
        server.Store.Settings["disabled_features"] = new System.Text.Json.Nodes.JsonArray("terms_of_service_screen");
        List<List<string>> screens = Run(@"frames 30
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput terry@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput terry
press AuthSignUpMenuPage.OnUsernameEntered
frames 90
screen
press TermsOfServiceMenuPage.OnAgreeClicked
press GenericChoicePopup.OnButtonClicked 1
screen
press TermsOfServiceMenuPage.OnAgreeClicked
press GenericChoicePopup.OnButtonClicked 0
frames 30
screen");
        Assert.Equal("TermsOfServiceMenuPage", Top(screens[0]));
        Assert.Contains("    MainText: text \"<b>PRIVAREN OY (LTD.) TERMS OF SERVICE</b>\"", screens[0]);
        Assert.Equal("TermsOfServiceMenuPage", Top(screens[1]));
        Assert.Equal("OnboardingInstrumentMenuPage", Top(screens[2]));
        Assert.NotNull(server.Store.Notifications.Single(n => n.Type == "Announcement").Read);
    }

    // Job: a news announcement without tags reaches the account made: it is logged as unsupported, and the sign-up
    // goes on to the instrument choice.
    [Fact]
    public void AnUntaggedAnnouncementIsOnlyLogged()
    {
        server.Store.Settings["announcements"] = System.Text.Json.Nodes.JsonNode.Parse("[{\"headline\": \"New songs are in\"}]");
        TextWriter console = Console.Out;
        var log = new StringWriter();
        List<List<string>> screens;
        Console.SetOut(log);
        try
        {
            screens = Run(@"frames 30
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput tara@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput tara
press AuthSignUpMenuPage.OnUsernameEntered
frames 90
screen");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Equal("OnboardingInstrumentMenuPage", Top(screens[0]));
        Assert.Contains("Unsupported announcement type: ", log.ToString());
    }

    // Job: two announcements reach the account made (the server sends the newest first): each is handled, not only
    // the newest.
    [Fact]
    public void EveryAnnouncementOfOneFetchIsHandled()
    {
        server.Store.Settings["announcements"] = System.Text.Json.Nodes.JsonNode.Parse(
            "[{\"headline\": \"New songs\", \"tags\": [\"songs\"]}, {\"headline\": \"New lessons\", \"tags\": [\"lessons\"]}]");
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            Run(@"frames 30
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput tina@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput tina
press AuthSignUpMenuPage.OnUsernameEntered
frames 90");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("Unsupported announcement type: songs", log.ToString());
        Assert.Contains("Unsupported announcement type: lessons", log.ToString());
    }

    // Rule: an account with no stored topics gets every notification; subscribing to one topic keeps the others.
    [Fact]
    public void SubscribingToATopicKeepsTheOthersOfAnAccountWithoutTopics()
    {
        Onboarded("ann");
        Run("ann", "frames 10");

        StudentManager.notificationsManager.SubscribeToTopic(NotificationsManager.WeeklyChallengeTopic);

        Assert.True(NotificationsManager.ShouldAllowAlertForTopic(NotificationsManager.SocialTopic));
    }

    // Job: a mission's action task runs its script: a sound, its task completed, the next mission's page opened and
    // moved, then it waits for a click on that page and goes on there, where it names a mission the syllabus does not
    // have (let be). Back: the mission with 2 of its 3 tasks done, the next one open.
    [Fact]
    public void AnActionTaskRunsItsScript()
    {
        Onboarded("ann");
        List<List<string>> screens = Run("ann", @"press MissionView[Welcome].OnClicked
frames 10
press GuidedMissionTaskView[A tour].OnClicked
press MiniGameTaskUI.OnPlayClicked
frames 60
screen
press UIEventTrigger.OnClick
frames 90");
        Assert.Equal("MissionMenuPage", Top(screens[0]));
        Assert.Contains("    heading: text \"FIRST NOTES\"", screens[0]);
        Assert.Equal(120f, GameObject.Find("MissionMenuPage").transform.localPosition.y);
        Assert.False(ScriptRunner.Instance.Running);
        Assert.Equal("MissionMenuPage", MenuManager.Instance.GetOpenMenuNames().Last());
        Do("key Escape\nframes 60\nscreen");
        Assert.Contains("    ProgressSlider: slider 0.6666667", Screens().Last());
        Assert.False(Syllabi.CurrentSyllabus.GetMission("start").GetTask(2).IsLocked);
        NoException();
    }
}
