using System.Linq;
using Xunit;

// Playing a song on the bass as a user does: the Player's start chain and input, the game's server stand-in in-process
// (its bass syllabus and songs), and the input device playing the WAV made for the job (Player/steps/play-bass.wav:
// the open A string plucked at 1.0 s, then the open D string at 1.5 s).
[Collection("Engine")]
public class PlayBassJobTests : JobRun
{
    // Job: a new account signs up and chooses the bass: the game asks a bassist no skill level (a newbie), only about
    // tuning, skipped. From the Songs tab "Low A" (the open A string twice) plays while the input plays the A, then the
    // D where the second A is asked: the end screen counts one right note of two, and the server keeps the bass score.
    [Fact]
    public void ANewBassistPlaysASongAndTheEndScreenCountsTheOneRightNote()
    {
        Start("play-bass.wav");
        SignUpAndChoose("bea", "secret", "Bass");
        FramesUntil(() => MenuPage<GenericChoicePopup>.IsTopmost() || MenuPage<TunerIntroMenuPage>.IsTopmost());
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Do("press GenericChoicePopup.OnButtonClicked 1");
        FramesUntil(() => MenuPage<TunerIntroMenuPage>.IsTopmost());
        Assert.False(MenuPage<OnboardingSkillsMenuPage>.Visible.Value);
        Do("press TunerIntroMenuPage.OnSkipClicked");
        FramesUntil(() => MenuPage<MenuBar>.Visible.Value);
        CloseNews();
        Assert.Equal(Instrument.Bass, ProfileManager.CurrentInstrument);
        OpenSong("Low A");
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());

        SongPlayInformation played = Assert.Single(ScoringHandler.Instance.CurrentSongRecords);
        Assert.Equal(1, played.TotalCorrectlyPlayedEvents);
        Assert.Equal(2, ScoringHandler.Instance.ScoreCalculator.EventCount);
        int score = ScoringHandler.Instance.GetLatestTotalScore();
        Assert.InRange(score, 300, 600);
        SongEndMenuPage end = MenuPage<SongEndMenuPage>.Instance;
        Assert.Equal("LOW A", end.Title.text);
        FramesUntil(() => end.ScoreCounter.ScoreLabel.text == score.ToString());
        GameServer.User bea = server.Store.FindByEmailOrUsername("bea");
        FramesUntil(() => server.Store.Scores.Any(s => s.UserId == bea.Id));
        GameServer.Score sent = server.Store.Scores.Single(s => s.UserId == bea.Id);
        Assert.Equal(("bass-open-a", score, "bass"), (sent.SongId, sent.Points, sent.Instrument));
    }
}
