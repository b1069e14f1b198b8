using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// The collections a search finds beyond the Songs tab's preview, as a user reaches them: the game started as the
// Player starts it, the input through the Player's commands, the game's server stand-in in-process.
[Collection("Engine")]
public class CollectionSearchJobTests : JobRun
{
    // Job: a phrase that more collections hold than the preview shows: the preview shows the first three and
    // "See more", which opens the page listing every collection found.
    [Fact]
    public void SeeMoreListsEveryCollectionFound()
    {
        Onboarded("cy");
        List<List<string>> screens = Run(LogIn("cy") + @"
press TopMenuButton[Songs].OnClicked
frames 20
type SongsMenuBar.inputField the
press SongsMenuBar.OnSearchPhraseChanged the
press SongsMenuBar.OnSearchPhraseEndEdit
frames 30
screen
press CollectionGridItem[See more].button
frames 30
screen");
        List<string> found = server.Store.Collections.Where(c => c.Instrument == "guitar" && c.Public
            && (c.Title + " " + c.Description).IndexOf("the", StringComparison.OrdinalIgnoreCase) >= 0).Select(c => c.Title).ToList();
        Assert.True(found.Count > 3);
        List<string> preview = Page(screens[0], "SongMenuPage");
        Assert.Equal(found.Take(3).Select(t => "shows: \"" + t + "\"").Concat(new[] { "shows: \"See more\"" }),
            preview.SkipWhile(l => l != "shows: \"Collections\"").Skip(1));
        Assert.Equal(new[] { "shows: \"Collections with 'the'\"" }.Concat(found.Select(t => "shows: \"" + t + "\"")),
            Page(screens[1], "CollectionSearchMenuPage"));
    }

    // The screen's lines of one open page (its name line left out).
    static List<string> Page(List<string> screen, string page)
    {
        return screen.SkipWhile(l => l.Trim() != page).Skip(1).TakeWhile(l => l.StartsWith("    ")).Select(l => l.Trim()).ToList();
    }
}
