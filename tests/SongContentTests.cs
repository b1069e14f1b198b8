using System.Collections.Generic;
using Xunit;

// Song pages: the song overview's progress estimate, from the signed-in profile's song stars.
[Collection("Engine")]
public class SongContentTests
{
    // The overview suggests Practice or Play from the weakest part of the song (0 to 4 stars).
    [Fact]
    public void SongCompletionIsTheWeakestPartsStars()
    {
        var profile = new Profile((Dictionary<string, object>)MiniJSON.Json.Deserialize(@"{ ""_id"": ""c3"",
            ""currentSyllabusData"": { ""songs"": { ""s1"": { ""0"": { ""stars"": 3 }, ""1"": { ""stars"": 1 } } } } }"));
        SongProgress.SetProfile(profile);
        try
        {
            Assert.Equal(1, SongCompletionEstimator.Estimate("s1"));
            Assert.Equal(0, SongCompletionEstimator.Estimate("never-played"));
        }
        finally
        {
            SongProgress.SetProfile(null);
        }
    }

    // A copied song gets its own alignment data: editing the copy leaves the original's timings.
    [Fact]
    public void AlignmentDataCopyIsIndependent()
    {
        var original = new AlignmentMetaData(new[] { 0, 1 }, new[] { 0.5f, 2f }, new[] { 1f, 1f });

        var copy = original.DeepClone();
        copy.measureStartTimesInAudioSec[1] = 3f;

        Assert.Equal(2f, original.measureStartTimesInAudioSec[1]);
        Assert.Equal(new[] { 0, 1 }, copy.measureIndexes);
    }
}
