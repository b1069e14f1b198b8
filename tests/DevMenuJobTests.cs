using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

// The developer menu as an admin of the game's content runs it (Player/steps/dev-menu.txt as the Player runs it): the
// game started as the Player starts it, the user's input through the Player's commands, the game's server stand-in
// in-process with its seed accounts. The remote switch the creator needs is set as the variables page sets it (an
// override); it and the development mode the taps turn on are cleared after the test.
[Collection("Engine")]
public class DevMenuJobTests : JobRun
{
    public DevMenuJobTests()
    {
        server.Store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
        VariableDeclarations.Voice.AllowAccess.SetValueOverride(true);
    }

    public override void Dispose()
    {
        base.Dispose();
        VariableDeclarations.Reset();
        PrivarenSettings.DevelopmentMode = false;
    }

    // Job: four taps open nothing, five open the developer menu; its variables page lists every variable and takes an
    // edit; the test notification reaches the server; the instrument switched, the course map shows the bass's missions;
    // signed in as tom, who is no admin, the creator does not open; nothing throws.
    [Fact]
    public void TheDeveloperMenusControlsRun()
    {
        Start();
        Do(File.ReadAllText(StepsFile("dev-menu.txt")).TrimEnd());
        List<List<string>> screens = Screens();
        NoException();
        Assert.DoesNotContain(screens[0], l => l.Contains("DevMenu"));
        Assert.Contains("  DevMenu (active, not in MenuManager's stack)", screens[1]);
        Assert.Contains("    contents: active", screens[1]);
        foreach (IVariable variable in LeanplumVariableRegistry.AllVariables.Where(VariableRow.CanEdit))
            Assert.Contains("    shows: \"" + variable.Name + "\"", screens[2]);
        Assert.Equal("draft", VariableDeclarations.Voice.SyllabusVersion.Value);
        GameServer.User ada = server.Store.FindByEmailOrUsername("ada");
        Assert.Contains(server.Store.Notifications, n => n.UserId == ada.Id && (string)n.Data["headline"] == "This is a test notification.");
        Assert.Contains("    messageText: text \"Instrument was changed successfully!\"", screens[3]);
        Assert.Equal("bass", ada.LastInstrument);
        Assert.Contains("    shows: \"First grooves\"", screens[4]);
        Assert.Contains("    ProfileName: text \"tom\"", screens[5]);
        Assert.Null(MenuPage<InteractiveVideoEditorMenuPage>.Instance);
        Assert.DoesNotContain(screens[6], l => l.Contains("DevMenu"));
    }
}
