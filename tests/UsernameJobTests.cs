using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// An account without a username as a user meets it: the game started as the Player starts it, the user's input through
// the Player's commands (Player.InputCommands), the game's server stand-in in-process on a free port with its seed
// accounts.
[Collection("Engine")]
public class UsernameJobTests : JobRun
{
    // Job: an older account with e-mail and password only (the seed's vera@example.com) logs in and is asked for a
    // username first: a name with "@" is refused by the page, a taken one ("tess") by the server's answer whether it
    // is free; a free one is saved on the server, and the account, which has no instrument, gets the instrument choice.
    [Fact]
    public void AnAccountWithoutAUsernameSetsOneAfterLoggingIn()
    {
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        string steps = LogIn("vera@example.com", frames: 60) + "screen";
        foreach (string name in new[] { "vera@home", "tess", "vera" })
            steps += "\ntype AuthSetUsernameMenuPage.InputUsername " + name + "\npress AuthSetUsernameMenuPage.OnSetUsernameButtonClicked\nframes 60\nscreen";
        List<List<string>> screens = Run(steps);
        Assert.Equal("AuthSetUsernameMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"You have to enter a valid username (no @ allowed)\"", screens[1]);
        Assert.Contains("    shows: \"This username is already in use, please choose a different one\"", screens[2]);
        Assert.Equal("OnboardingInstrumentMenuPage", Top(screens[3]));
        Assert.Equal("vera", server.Store.FindByEmailOrUsername("vera@example.com").Username);
        Assert.Equal("vera", ProfileManager.Instance.Current.Username);
    }
}
