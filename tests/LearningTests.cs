using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The learning side of the game: the signed-in player's profile as the server answers it, the song
// stars it holds and the plan names.
[Collection("Engine")]
public class LearningTests
{
    static Dictionary<string, object> Dict(params object[] pairs)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
        return d;
    }

    // Job: the /profile answer becomes the player's profile: names, email, topics, greeting name.
    [Fact]
    public void ProfileAnswerGivesThePlayersDetails()
    {
        var profile = new Profile(Dict(
            "_id", "u1", "username", "ana", "email", "ana@example.com", "first_name", "Ana",
            "notification_topics", new List<object> { "news", "", 3, "news" }));

        Assert.Equal("ana", profile.Username);
        Assert.Equal("Ana", profile.DisplayName);
        Assert.False(profile.HasTemporaryEmail());
        Assert.Equal(new HashSet<string> { "news" }, profile.EnabledNotificationTopics);
        Assert.True(profile.IsNotPublic);
    }

    // Rule: a placeholder address ("NA_…" without "@") counts as no email; the username greets when
    // there is no first name.
    [Fact]
    public void PlaceholderEmailAndMissingFirstName()
    {
        var profile = new Profile(Dict("_id", "u2", "username", "bo", "email", "NA_123"));

        Assert.True(profile.HasTemporaryEmail());
        Assert.Equal("bo", profile.DisplayName);
        Assert.Null(profile.EnabledNotificationTopics);
    }

    // Job: the stars kept in the profile's syllabus data are read per song part.
    [Fact]
    public void SongStarsAreReadFromTheProfile()
    {
        var songs = Dict("song1", Dict("0", Dict("stars", 3), "1", Dict("stars", 1)));
        var profile = new Profile(Dict("_id", "u3", "currentSyllabusData", Dict("songs", songs)));

        SongProgress.SetProfile(profile);

        Assert.Equal(new[] { 3, 1 }, SongProgress.GetStars("song1"));
        Assert.Equal(1, SongProgress.GetPartStars("song1", 1));
        Assert.Equal(0, SongProgress.GetPartStars("song1", 2));
        Assert.Empty(SongProgress.GetStars("other"));
        Assert.Empty(SongProgress.GetChangedPlayables());
    }

    // Job: a plan's name comes from its product id; a streak plan names the days in a row.
    [Fact]
    public void PlanNamesFollowTheProductId()
    {
        Assert.True(PlanNames.StreaksEnabled("phrase_streak_7"));
        Assert.Equal(7, PlanNames.GetTargetStreak("phrase_streak_7"));
        Assert.False(PlanNames.StreaksEnabled("phrase_30"));
        Assert.Equal(0, PlanNames.GetTargetStreak("phrase"));
    }
}
