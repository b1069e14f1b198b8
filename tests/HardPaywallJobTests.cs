using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The hard paywall as a free player meets it: the game started as the Player starts it, the user's input through the
// Player's commands, the game's server stand-in in-process on a free port with its seed accounts. The free-trial
// switch is set as the game's own variables menu sets it (an override) and cleared after the test.
[Collection("Engine")]
public class HardPaywallJobTests : JobRun
{
    public override void Dispose()
    {
        base.Dispose();
        VariableDeclarations.Reset();
    }

    // Job: the seed account "nell" used up its free lesson time (its progress names when the next lesson is due):
    // with the free-trial switch on, playing a free song opens the hard paywall instead; its trial button opens the
    // shop.
    [Fact]
    public void PlayingWithTheLessonTimeUsedUpOpensTheHardPaywall()
    {
        VariableDeclarations.Revenue.FreeTrialEnabled.SetValueOverride(true);
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        List<List<string>> screens = Run("nell", @"
press TopMenuButton[Songs].OnClicked
frames 30
press CollectionGridItem[Rock].EnterCollection
frames 60
press ContentListRow[Open A].OnPlaySelected
frames 60
press SongOverview.OnPlayClicked
frames 30
screen
press HardPaywallMenuPage.StartFreeTrial
frames 60
screen");
        Assert.Equal("HardPaywallMenuPage", Top(screens[0]));
        Assert.Contains(screens[0], l => l.Contains("Your free lesson time for today is up."));
        Assert.True(AdLessonController.Instance.NoFeedbackToUser);
        Assert.Equal("ShopMenuPage", Top(screens[1]));
    }
}
