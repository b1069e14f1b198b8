using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The accounts, onboarding and profile jobs as a user runs them: the game started as the Player starts it, the user's
// input through the Player's commands (Player.InputCommands), the game's server stand-in in-process on a free port.
[Collection("Engine")]
public class AccountsJobTests : JobRun
{
    // Job: a new player signs up on the sign-up page: an e-mail without its domain is refused by the page itself, the
    // right one goes on through password and username; the account is made on the server and signed in, and the
    // next screen is the instrument choice.
    [Fact]
    public void APlayerSignsUpAndIsAskedForAnInstrument()
    {
        List<List<string>> screens = Run(@"
frames 20
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput ann@example
press AuthSignUpMenuPage.OnEmailEntered
screen
type AuthSignUpMenuPage.EmailInput ann@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput ann
press AuthSignUpMenuPage.OnUsernameEntered
frames 60
screen");
        Assert.Equal("AuthSignUpMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"You have to enter a valid email address\"", screens[0]);
        Assert.Equal("OnboardingInstrumentMenuPage", Top(screens[1]));
        Assert.Equal("ann", server.Store.FindByEmailOrUsername("ann@example.com").Username);
        Assert.Equal("ann", ProfileManager.Instance.Current.Username);
    }

    // Rule: a username another account has is refused by the server (409), and the sign-up page marks the username.
    [Fact]
    public void ATakenUsernameIsMarkedOnTheSignUpPage()
    {
        server.Store.AddUser("bob@example.com", "ann", "secret");
        List<List<string>> screens = Run(@"
frames 20
press AuthStartUpMenuPage.OnCreateAccountButtonClick
type AuthSignUpMenuPage.EmailInput ann@example.com
press AuthSignUpMenuPage.OnEmailEntered
type AuthSignUpMenuPage.PasswordInput secret
press AuthSignUpMenuPage.OnPasswordEntered
type AuthSignUpMenuPage.UsernameInput ann
press AuthSignUpMenuPage.OnUsernameEntered
frames 40
screen");
        Assert.Equal("AuthSignUpMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"This username is already in use, please choose a different one.\"", screens[0]);
        Assert.Null(server.Store.FindByEmailOrUsername("ann@example.com"));
    }

    // Job: log out from the profile settings (Settings, Profile in the menu bar), then log in with a wrong password
    // (the page says so) and the right one: the menu bar comes back with the player's name, and the missions page
    // with the seeded syllabus.
    [Fact]
    public void APlayerLogsOutAndLogsInWithAWrongThenTheRightPassword()
    {
        Onboarded("ann");
        List<List<string>> screens = Run(LogIn("ann@example.com") + @"
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Profile].OnClicked
screen
press ProfileSettingsMenuPage.Logout
frames 40
press AuthStartUpMenuPage.OnLogInButtonClick
type AuthLogInMenuPage.InputEmailUsername ann@example.com
type AuthLogInMenuPage.InputPassword wrong
press AuthLogInMenuPage.OnLogInButtonClicked
frames 40
screen
type AuthLogInMenuPage.InputPassword secret
press AuthLogInMenuPage.OnLogInButtonClicked
frames 100
screen");
        Assert.Equal("ProfileSettingsMenuPage", Top(screens[0]));
        Assert.Contains("    profileEmail: text \"ann@example.com\"", screens[0]);
        Assert.Equal("AuthLogInMenuPage", Top(screens[1]));
        Assert.Contains("    shows: \"Failed to log in.\r\nPlease check your email or password.\"", screens[1]);
        Assert.Contains("  MenuBar (active, not in MenuManager's stack)", screens[2]);
        Assert.Contains("    ProfileName: text \"ann\"", screens[2]);
        // The seeded syllabus: the guitar's first mission.
        Assert.Contains("    shows: \"Welcome\"", screens[2]);
        // The scene torn down at the log-out threw nothing.
        NoException();
    }

    // Job: the next start signs in by itself with the session kept from the last one (its cookie, kept on disk).
    [Fact]
    public void TheNextStartSignsInWithTheKeptSession()
    {
        Onboarded("ann");
        Run(LogIn("ann@example.com"));
        Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(Application.dataPath), "Cookies")));
        EngineLoop.Reset();
        List<List<string>> screens = Run(@"
frames 100
screen");
        Assert.Contains("    ProfileName: text \"ann\"", screens[0]);
        Assert.Equal("ann", ProfileManager.Instance.Current.Username);
    }

    // Job: a forgotten password. An address that is no e-mail is refused by the page; an unknown one is marked at the
    // field; a known one is taken by the server (which logs it and sends no mail), and the page says it is sent.
    [Fact]
    public void AForgottenPasswordIsAskedForByEmail()
    {
        server.Store.AddUser("ann@example.com", "ann", "secret");
        List<List<string>> screens = Run(@"
frames 20
press AuthStartUpMenuPage.OnLogInButtonClick
press AuthLogInMenuPage.OnForgotPassLinkClicked
type AuthForgotPassMenuPage.InputEmail nobody
press AuthForgotPassMenuPage.OnResetPasswordClick
screen
type AuthForgotPassMenuPage.InputEmail nobody@example.com
press AuthForgotPassMenuPage.OnResetPasswordClick
frames 20
screen
type AuthForgotPassMenuPage.InputEmail ann@example.com
press AuthForgotPassMenuPage.OnResetPasswordClick
frames 20
screen");
        Assert.Contains("    shows: \"You have to enter a valid email\"", screens[0]);
        Assert.Contains("    shows: \"Email not found. Please verify your email and try again.\"", screens[1]);
        Assert.Equal("GenericChoicePopup", Top(screens[2]));
        Assert.Contains("    messageText: text \"Instructions on how to reset your password have been sent to your email\"", screens[2]);
    }

    // Job: the onboarding after the first sign-in, on the piano: the instrument, no notifications, a newbie, an
    // acoustic piano; the server keeps the instrument and the finished onboarding, and the home screen opens.
    [Fact]
    public void APlayerOnboardsOnThePianoToTheHomeScreen()
    {
        server.Store.AddUser("ann@example.com", "ann", "secret");
        List<List<string>> screens = Run(LogIn("ann@example.com", frames: 40) + @"
press OnboardingInstrumentMenuPage.SetInstrument Piano
frames 10
press GenericChoicePopup.OnButtonClicked 1
frames 40
press OnboardingSkillsMenuPage.SetSkillLevel Newbie
frames 10
screen
press WhatIsYourPianoSetupScreen.UserPressedAcousticPiano
frames 180
screen");
        Assert.Equal("WhatIsYourPianoSetupScreen", Top(screens[0]));
        Assert.Contains("  MenuBar (active, not in MenuManager's stack)", screens[1]);
        GameServer.User user = server.Store.FindByEmailOrUsername("ann");
        Assert.Equal("piano", user.LastInstrument);
        Assert.Contains("piano", user.Onboarded);
    }

    // Job: the profile's settings: the social notifications switched off (kept on the server); the daily goal page
    // with the week's activity and the goal, and the activity page its link opens; then the instrument switched to the
    // piano in the game settings: its syllabus too, and the piano's onboarding begins.
    [Fact]
    public void APlayerChangesNotificationsAndSwitchesTheInstrument()
    {
        Onboarded("ann");
        List<List<string>> screens = Run(LogIn("ann@example.com") + @"
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Notifications].OnClicked
press NotificationsSettingsMenuPage.SocialSwitch.Toggle
press NotificationsSettingsMenuPage.OnNotificationTypeToggled
frames 10
screen
press TopMenuButton[Home].OnClicked
press BottomMenuButton[Daily goal].OnClicked
frames 30
screen
link privaren://dailygoal
frames 30
screen
press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Game].OnClicked
press GameSettingsMenuPage.SelectInstrument Piano
frames 80
screen");
        Assert.Contains("    SocialSwitch (Switch): off", screens[0]);
        GameServer.User user = server.Store.FindByEmailOrUsername("ann");
        Assert.DoesNotContain("social", user.NotificationTopics);
        Assert.Contains("wc", user.NotificationTopics);
        Assert.Contains("    shows: \"This week\"", screens[1]);
        Assert.Contains("    shows: \"Best: <b>0</b>\"", screens[1]);
        Assert.Equal("ProfileActivityMenuPage", Top(screens[2]));
        Assert.Equal("piano", user.LastInstrument);
        Assert.Equal("OnboardingSkillsMenuPage", Top(screens[3]));
        NoException();
    }

    // Job: another player's profile from the link that player shares: the public profile page with the player's name
    // and statistics; followed (kept on the server); a link to a player the server does not have: the game's error pop-up.
    [Fact]
    public void APlayerOpensAnotherPlayersProfileAndFollows()
    {
        GameServer.User ann = Onboarded("ann");
        GameServer.User bo = Onboarded("bo");
        List<List<string>> screens = Run("ann", "link privaren://profile/" + bo.Id + @"
frames 60
screen
press PublicProfileMenuPage.OnFollowToggled
frames 20
link privaren://profile/5eed000000000000000000ff
frames 60
screen");
        Assert.Equal("PublicProfileMenuPage", Top(screens[0]));
        Assert.Contains("    NameLabel: text \"bo\"", screens[0]);
        Assert.Contains("    shows: \"Statistics\"", screens[0]);
        Assert.Contains(bo.Id, ann.Following);
        Assert.Equal("GenericErrorPopup", Top(screens[1]));
    }

    // Job: sign-in with Facebook, which the SDK's stand-in refuses: nobody is signed in and the start page stays, its
    // "play now" not offered (the remote setting is off).
    [Fact]
    public void AFacebookSignInIsRefused()
    {
        List<List<string>> screens = Run(@"
frames 20
press AuthStartUpMenuPage.OnFacebookLogInButtonClick
frames 20
screen");
        Assert.Equal("AuthStartUpMenuPage", Top(screens[0]));
        Assert.Contains("    PlayNowButton: not active", screens[0]);
        Assert.Null(ProfileManager.Instance.Current);
    }
}
