/*
 * Part list for a song. The part count comes from the song's aux data, and each item is
 * initialized with both the song and the exercise data. Star counts come either from the current
 * session's score records or from stored progress.
 */
using System.Linq;

public class SongPartList : PartList<SongPartItem, SongData>
{
    public SongData SongData { get; private set; }
    public SongData ExerciseData { get; private set; }
    protected override int PartCount { get { return SongData.AuxData.PartCount; } }

    public void Initialize(SongData songData, SongData exerciseData, bool locked, int? currentPart, bool endScreen, int minRequiredStarCount = 1)
    {
        SongData = songData;
        ExerciseData = exerciseData;
        Populate(locked, currentPart, endScreen, minRequiredStarCount);
    }

    protected override void PopulatePartItem(SongPartItem item, int part, int? currentPart, bool endScreen,
        float delay)
    {
        item.Initialize(SongData, ExerciseData, part, currentPart, endScreen, delay);
    }

    /// <summary>
    /// With benefitOfTheDoubt it takes the best star count among current records for this song and
    /// part; records with 2 and 3 stars give 3, and no match gives 0 through DefaultIfEmpty.
    /// </summary>
    protected override int GetStarCount(int part, bool benefitOfTheDoubt)
    {
        if (benefitOfTheDoubt)
        {
            var records = ScoringHandler.Instance.CurrentSongRecords;
            var forPart = records.Where(record => record.SongId == SongData.SongId && record.SongPartIndex == part);
            return forPart.Select(record => record.StarCount).DefaultIfEmpty().Max();
        }
        return SongProgress.GetPartStars(SongData.SongId, part);
    }
}
