using System.Collections.Generic;
using Xunit;

// Rating a song as a user does (Player/steps/rating.txt): the Player's start chain and input, the game's server stand-in
// in-process, the input device playing the A string twice (Player/steps/play-guitar-open-a.wav).
[Collection("Engine")]
public class RatingJobTests : JobRun
{
    // Job: "Open A" played, its rating page: no star, no submit button; the second star shows the feedback options; one
    // chosen and a comment typed, submitted: the server keeps the rating with both and the page closes.
    [Fact]
    public void APlayedSongIsRatedWithAReasonAndAComment()
    {
        GameServer.User ria = Onboarded("ria");
        Start("play-guitar-open-a.wav");
        Do(LogIn("ria"));
        CloseNews();
        OpenSong("Open A");
        Do("press SongOverview.OnPlayClicked");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost());
        List<string> screens = Texts(@"press SongEndMenuPage.OnRatingDisplayClicked
frames 10
screen
press RatingButtons.OnLevelSelect ratingButtons[1]
screen
press FeedbackOption[The exercise is too difficult].OnSelect
type RatingForm.commentsText Too fast for me.
press RatingMenuPage.submitButton");
        FramesUntil(() => MenuPage<SongEndMenuPage>.IsTopmost() && server.Store.Ratings.Count == 1);

        Assert.Contains("submitButton: button not active", screens[0]);
        Assert.DoesNotContain("The exercise is too difficult", screens[0]);
        Assert.Contains("submitButton: button active", screens[1]);
        Assert.Contains("shows: \"The exercise is too difficult\"", screens[1]);
        GameServer.Rating rating = server.Store.Ratings[0];
        Assert.Equal((ria.Id, "song", "guitar-open-a", 2, "Too fast for me."), (rating.UserId, rating.Type, rating.TargetId, rating.Value, rating.Comment));
        Assert.Equal(new List<int> { 1 }, rating.Options);
        NoException();
    }
}
