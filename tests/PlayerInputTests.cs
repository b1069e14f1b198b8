using System.Collections.Generic;
using Xunit;

// A user's input through the Player (Player/InputCommands.cs): the steps of the README's example, from the start
// screen to the log-in page and back.
[Collection("Engine")]
public class PlayerInputTests : JobRun
{
    const string Steps = @"
# From the start screen to the log-in page
frames 10
screen
press AuthStartUpMenuPage.OnLogInButtonClick
screen
# The password alone: the page's own check keeps the log-in back
type AuthLogInMenuPage.InputPassword.InputField secret
press AuthLogInMenuPage.OnLogInButtonClicked
screen
# The address too: the page signs in and answers the failed request
type AuthLogInMenuPage.InputEmailUsername.InputField user@example.com
press AuthLogInMenuPage.OnLogInButtonClicked
screen
frames 60
screen
# The back button, then on the start page the exit question
key Escape
screen
key Escape
screen";

    // Job: a user logs in from the start screen. The log-in button opens the log-in page; with the address left
    // empty the page sends nothing and shows its error; with both fields it waits "Signing in...", and when the
    // request fails (no server at the address) it clears the password and says so; the back button closes it, and
    // on the start page asks whether to exit.
    [Fact]
    public void LogInStepsRunThroughTheRealPages()
    {
        // No server at the address.
        server.Dispose();
        List<List<string>> screens = Run(Steps);
        Assert.Equal(7, screens.Count);
        Assert.Equal("AuthStartUpMenuPage", Top(screens[0]));
        Assert.Equal("AuthLogInMenuPage", Top(screens[1]));
        Assert.Equal("AuthLogInMenuPage", Top(screens[2]));
        Assert.Contains("    InputPassword (NativeEditBox): field \"secret\"", screens[2]);
        Assert.Contains("    shows: \"Please enter your email or username\"", screens[2]);
        Assert.Equal("GenericWaitingScreen", Top(screens[3]));
        Assert.Contains("    LoadingText: text \"Signing in...\"", screens[3]);
        Assert.Equal("AuthLogInMenuPage", Top(screens[4]));
        Assert.Contains("    InputEmailUsername (NativeEditBox): field \"user@example.com\"", screens[4]);
        Assert.Contains("    InputPassword (NativeEditBox): field \"\"", screens[4]);
        Assert.Contains("    shows: \"Failed to log in.\r\nPlease check your email or password.\"", screens[4]);
        Assert.Equal("AuthStartUpMenuPage", Top(screens[5]));
        Assert.Equal("GenericChoicePopup", Top(screens[6]));
        Assert.Contains("    title: text \"Exit Privaren\"", screens[6]);
        Assert.Contains("    shows: \"No\"", screens[6]);
    }

    // Rule: the input plays in real time, so the frames keep to it as a device's display does: after a slow frame the
    // next ones still take their time (the game's waits counted in frames last as long), and each advances the game's
    // clock by the real time since the one before.
    [Fact]
    public void FramesAfterASlowOneKeepToRealTime()
    {
        Start();
        Do("frames 10");
        var real = System.Diagnostics.Stopwatch.StartNew();
        float before = UnityEngine.Time.time;
        System.Threading.Thread.Sleep(200);
        Do("frames 20");
        Assert.True(real.Elapsed.TotalSeconds > 0.2 + 19 / 60.0, real.Elapsed.TotalSeconds + " s");
        Assert.InRange(UnityEngine.Time.time - before, real.Elapsed.TotalSeconds - 0.03, real.Elapsed.TotalSeconds + 0.03);
    }
}
