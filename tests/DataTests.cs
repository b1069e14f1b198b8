/*
 * Feeds server-shaped JSON, parsed by MiniJSON or Json.NET, into the game's data models and checks
 * what they expose: profile statistics with formatted text and totals across instruments, a song's
 * rating and meta fields, the signed-in profile, and saved task progress. Sections left out of the
 * JSON are tested too, to pin the defaults the screens rely on.
 */
using System.Collections.Generic;
using Xunit;

// Data models as the game reads them from the server's JSON.
public class DataTests
{
    // The profile's "stats" block as the server sends it: numbers as floats, one entry an instrument.
    const string StatsJson = @"{
        ""guitar"": { ""play_time"": 90061.0, ""practice_time"": 59.0, ""notes_green"": 1234567.0, ""tasks_completed"": 3.0,
                      ""song_stars_gained"": { ""silver"": 2.0, ""gold"": 1.0 } },
        ""piano"":  { ""play_time"": 39.0, ""practice_time"": 1.0, ""notes_green"": 3.0, ""tasks_completed"": 2.0,
                      ""song_stars_gained"": { ""silver"": 1.0, ""gold"": 4.0 } }
    }";

    [Fact]
    public void ProfileStatsScreenShowsEachInstrumentAndTheTotals()
    {
        var stats = new ProfileStats();
        // The cast holds because the top level of StatsJson is a JSON object; each key under it is
        // an instrument.
        stats.Load((Dictionary<string, object>)MiniJSON.Json.Deserialize(StatsJson));

        var guitar = stats[Instrument.Guitar];
        // Play time is in seconds: 90061 is 25 h, 1 min and 1 s, and the hours go past 24 instead
        // of turning into days.
        Assert.Equal("25:01:01", guitar.FormattedStats[ProfileStats.StatType.PlayTime]);
        Assert.Equal("1 234 567", guitar.FormattedStats[ProfileStats.StatType.NotesCorrectlyPlayed]);
        // Total play time adds practice time: 90061 + 59 = 90120 s, which is 25:02:00.
        Assert.Equal("25:02:00", guitar.FormattedStats[ProfileStats.StatType.TotalPlayTime]);

        // Global sums the instruments: 90061 + 39 = 90100 s of play, 3 + 2 tasks, silver 2 + 1 and
        // gold 1 + 4.
        Assert.Equal(90100, stats.Global.PlayTime);
        Assert.Equal(5, stats.Global.TasksCompleted);
        Assert.Equal(3, stats.Global.SongStarsGained.Silver);
        Assert.Equal(5, stats.Global.SongStarsGained.Gold);
        // 90100 s is 25 h, 1 min and 40 s.
        Assert.Equal("25:01:40", stats.Global.FormattedStats[ProfileStats.StatType.PlayTime]);
    }

    [Fact]
    public void AnInstrumentWithoutStatsShowsZeroes()
    {
        var stats = new ProfileStats();
        // After loading null there must still be an entry for every instrument, here Bass, filled
        // with zeroes.
        stats.Load(null);

        Assert.Equal("00:00:00", stats[Instrument.Bass].FormattedStats[ProfileStats.StatType.PlayTime]);
        Assert.Equal("0", stats.Global.FormattedStats[ProfileStats.StatType.NotesCorrectlyPlayed]);
    }

    [Fact]
    public void ASongsRatingIsReadFromTheServersMetaSection()
    {
        // The rating sits under the song's meta section, and the count is sent as a float.
        var song = (Dictionary<string, object>)MiniJSON.Json.Deserialize(
            @"{ ""_id"": ""s1"", ""meta"": { ""avgRating"": 4.25, ""ratingsCount"": 12.0 } }");
        var fromDictionary = new RatingMeta(song);
        Assert.Equal(4.25f, fromDictionary.AverageRating.Value);
        // 12.0 arrives as a float and is read as the whole number 12.
        Assert.Equal(12, fromDictionary.RatingsCount.Value);

        // Json.NET fills the private fields; the observable values are rebuilt after deserialising.
        var fromJson = Newtonsoft.Json.JsonConvert.DeserializeObject<RatingMeta>(@"{ ""avgRating"": 3.5, ""ratingsCount"": 2 }");
        Assert.Equal(3.5f, fromJson.AverageRating.Value);
        Assert.Equal(2, fromJson.RatingsCount.Value);

        // An empty dictionary, which has no meta section, gives a zero average instead of
        // throwing.
        Assert.Equal(0f, new RatingMeta(new Dictionary<string, object>()).AverageRating.Value);
    }

    [Fact]
    public void ASongsMetaSectionGivesTuningCapoAndLicence()
    {
        var song = (Dictionary<string, object>)MiniJSON.Json.Deserialize(@"{ ""_id"": ""s1"", ""meta"": {
            ""tuning"": [64, 59, 55, 50, 45, 38], ""capo"": 2.0, ""playCount"": 7.0, ""isTranscribed"": true,
            ""isLicensed"": true, ""avgRating"": 4.5 } }");
        var meta = new NowPlayingData(song);

        // The tuning numbers become an sbyte array, in the order they were sent.
        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 38 }, meta.Tuning);
        Assert.Equal(2, meta.Capo);
        Assert.Equal(7, meta.PlayCount);
        Assert.True(meta.IsTranscribed);
        // Flags the JSON leaves out read as false, and a missing pitch range reads as null.
        Assert.False(meta.IsMelodyTranscribed);
        Assert.True(meta.IsLicensed);
        Assert.Equal(4.5f, meta.AverageRating.Value);
        Assert.Null(meta.PitchRange);

        var written = meta.ToDictionary();
        // Assert.Equal compares boxed objects here, so capo must be written back as the int 2 and
        // the flag as a bool.
        Assert.Equal(2, written["capo"]);
        Assert.Equal(true, written["isTranscribed"]);
        // Fields that were absent are not written back.
        Assert.False(written.Contains("ratingsCount"));
    }
    // The profile the game builds from the server's /profile answer (parsed by MiniJSON, as ProfileManager does).
    [Fact]
    public void TheSignedInProfileIsReadFromTheServersProfileAnswer()
    {
        // The answer carries a group, a teacher-claim answer, reminder settings, per-instrument
        // onboarding and the current syllabus data.
        var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(@"{
            ""_id"": ""u1"", ""group"": ""b"", ""dummy"": true, ""last_used_instrument"": ""piano"",
            ""claims_teacher"": { ""answer"": ""ignored"" },
            ""settings"": { ""daily_reminder"": { ""enabled"": true, ""days"": [1, 3] } },
            ""onboarding_completed"": { ""guitar"": true, ""bass"": false },
            ""currentSyllabusData"": { ""syllabus"": ""piano"", ""levels"": { ""rhythm"": 2.0 } } }");

        var profile = new Profile(json);

        Assert.Equal("u1", profile.Id);
        Assert.True(profile.IsDummyUser);
        Assert.False(profile.IsAdmin);
        Assert.Equal(Instrument.Piano, profile.LastUsedInstrument);
        // The claims_teacher answer "ignored" maps to ClaimsTeacherResult.Ignored.
        Assert.Equal(Profile.ClaimsTeacherResult.Ignored, profile.IsTeacher);
        // The reminder days come out as an int array built from the parsed JSON list.
        Assert.Equal(new[] { 1, 3 }, profile.Settings.dailyReminderDays);
        Assert.True(profile.IsOnboardingCompleted(Instrument.Guitar));
        Assert.False(profile.IsOnboardingCompleted(Instrument.Bass));
        Assert.Equal("piano", profile.CurrentSyllabusData.GetPrimitive("syllabus"));
        // GetPrimitive gives null for a key that the syllabus data lacks.
        Assert.Null(profile.CurrentSyllabusData.GetPrimitive("tasks"));
    }

    // A profile without the optional sections: no teacher answer yet, reminder off, nothing onboarded.
    [Fact]
    public void AProfileWithoutOptionalSectionsAsksAndHasNoOnboarding()
    {
        var profile = new Profile(new Dictionary<string, object> { { "_id", "u2" } });

        Assert.Equal(Profile.ClaimsTeacherResult.Ask, profile.IsTeacher);
        Assert.False(profile.Settings.dailyReminderEnabled);
        Assert.False(profile.IsOnboardingCompleted(Instrument.Guitar));
        // AddOnboarding marks the instrument on the loaded profile at once.
        profile.AddOnboarding(Instrument.Guitar);
        Assert.True(profile.IsOnboardingCompleted(Instrument.Guitar));
    }
    // Saved task progress in the profile's syllabus data, as /profile/update/progress sends it (completion as invariant text).
    [Fact]
    public void SavedTaskProgressIsReadFromTheProfilesSyllabusData()
    {
        var profile = new Profile((Dictionary<string, object>)MiniJSON.Json.Deserialize(@"{ ""_id"": ""u3"",
            ""currentSyllabusData"": { ""unlockAllContent"": true, ""tasks"": { ""t1"": { ""completion"": ""0.5"", ""stars"": ""2"" } } } }"));

        DictionaryData task = profile.CurrentSyllabusData.GetChild("tasks").GetChild("t1");

        // GetFloat and GetInt parse the string values: "0.5" must give 0.5f and "2" must give 2.
        Assert.Equal(0.5f, task.GetFloat("completion", 0f));
        Assert.Equal(2, task.GetInt("stars", 0));
        Assert.True(profile.CurrentSyllabusData.GetBool("unlockAllContent", false));
        // A child that the data lacks gives null.
        Assert.Null(profile.CurrentSyllabusData.GetChild("songs"));
    }
}
