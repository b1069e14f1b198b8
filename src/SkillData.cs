using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using UnityEngine;
using Newtonsoft.Json;

// Score data that is unique for every users per song and song part
public class SkillData
{
    [JsonProperty("songId")]
    public string SongId { get; set; }

    [JsonProperty("songPartId")]

    public int SongPartIndex { get; set; }

    [JsonProperty("score")]
    public int Score { get; set; }

    [JsonProperty("nbEvents")]
    public int EventsInPart { get; set; }

    // Correctly played events per timing bracket
    // For example (pseudocode):
    // timing = [ 20, 1, 3, 0, 0 ];
    // 20 are perfectly played 
    // 1 is good 
    // 3 are ok 
    // 0 are too early, too late or miss 
    [JsonProperty("timing")]
    public int[] CorrectlyPlayedEventsByTiming { get; set; }

    [JsonProperty("finished")]
    public bool PartFinishedSuccessfully { get; set; }

    [JsonProperty("time")]

    public int TimeStamp { get; set; }

    /// <summary>
    /// Sum of the timing brackets. -1 marks a record built from a star count alone, which has no
    /// event counts.
    /// </summary>
    public int TotalCorrectlyPlayedEvents { get; private set; }

    [JsonProperty("stars")]
    public int StarCount { get; set; }

    /// <summary>
    /// True only for records built from a star count alone; these carry no event or timing data.
    /// </summary>
    public bool ArchivedRecord { get; private set; }

    /// <summary>
    /// Private, but still written and read through its JsonProperty.
    /// </summary>
    [JsonProperty("partCount")]
    //number of parts per song
    private int PartCount { get; set; }

    [JsonProperty("instrument")]
    //guitar or bass
    private string SongInstrument { get; set; }

    /// <summary>
    /// returns the hit window record for this score
    /// </summary>
    public KochavaMissionResultCollection TimingRecord
    {
        get
        {
            // Built on first read and then cached. Null while the timing array is null or empty,
            // and a later change to the array does not rebuild it.
            if(timingRecord == null && CorrectlyPlayedEventsByTiming != null && CorrectlyPlayedEventsByTiming.Length > 0)
            {
                timingRecord = new KochavaMissionResultCollection(CorrectlyPlayedEventsByTiming);
            }
            return timingRecord;
        }
    }

    private KochavaMissionResultCollection timingRecord;

    /// <summary>
    /// Creates a new score object
    /// </summary>
    public SkillData(SongData song, int songPartIndex, int score, int eventsInPart, DateTime time, bool completedTestSuccessful, int[] correctWithTiming  )
    {
        // Time is stored as whole seconds since the Unix epoch, so one day after it gives 86400. A
        // null song gives a null SongId, one part and guitar.
        Initialize(song != null ? song.SongId : null, songPartIndex, score, eventsInPart, (int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, completedTestSuccessful, correctWithTiming, song != null ? song.AuxData.PartCount : 1, song != null ? song.Instrument : Instrument.Guitar);
    }

    /// <summary>
    /// Creates a new score object
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public SkillData(int[] timing, string songId, int songPartId, int score, int nbEvents, int time, bool finished)
    {
        // Parameter names match the JSON keys so Json.NET can bind them. Part count and instrument
        // get their zero defaults here. Stars, partCount and instrument are not constructor
        // parameters, so Json.NET assigns them after this runs when the JSON has them.
        Initialize(songId, songPartId, score, nbEvents, time, finished, timing);
    }

    // making skill records without actually playing the skills
    public SkillData(string songId, int songPartIndex, int score, int starCount)
    {
        // Only the star count is known: finished means at least one star, and timing stays null,
        // so TimingRecord returns null.
        SongId = songId;
        SongPartIndex = songPartIndex;
        Score = score;
        PartFinishedSuccessfully = starCount > 0 ? true : false;
        StarCount = starCount;
        ArchivedRecord = true;

        // -1 sets these apart from played records, whose total is never below 0.
        TotalCorrectlyPlayedEvents = -1;
    }

    /// <summary>
    /// basically a constructor
    /// </summary>
    private void Initialize(string songId, int songPartIndex, int score, int eventsInPart, int time, bool finished, int[] correctlyPlayedByTiming, int partCount = 0, Instrument instrument = 0)
    {
        ArchivedRecord = false;
        SongId = songId;
        SongPartIndex = songPartIndex;
        Score = score;
        EventsInPart = eventsInPart;
        PartFinishedSuccessfully = finished;
        TimeStamp = time;
        PartCount = partCount;
        SongInstrument = InstrumentEx.ApiString(instrument);

        CorrectlyPlayedEventsByTiming = correctlyPlayedByTiming;
        // The timing array must not be null. The total starts from 0 because each constructor
        // calls this once.
        for (int i = 0; i < correctlyPlayedByTiming.Length; i++)
        {
            TotalCorrectlyPlayedEvents += CorrectlyPlayedEventsByTiming[i];
        }

        // Must run last, because it reads the finished flag, EventsInPart and the total set above.
        StarCount = CalculateStarCount();
    }
    
    /// <summary>
    /// calculates the star count for this score
    /// </summary>
    private int CalculateStarCount()
    {
        // An unfinished part gets no stars, however many events were hit.
        if (!PartFinishedSuccessfully)
        {
            return 0;
        }
        // A finished part with no events gets one star; this also keeps the ratio below from
        // dividing by zero.
        if(EventsInPart == 0)
        {
            return 1;
        }
        // Four stars only when every event is correct; otherwise at most three.
        if(EventsInPart == TotalCorrectlyPlayedEvents)
        {
            return 4;
        }

        int starCount = 1;

        // Example: 20 of 24 correct gives 0.83 and 3 stars, 17 of 24 gives 0.71 and 2, and 16 of
        // 24 gives 0.667 and 1.
        float ratio = (float)TotalCorrectlyPlayedEvents / (float)EventsInPart;
        
        if (ratio < 0.67f)
        {
            starCount = 1;
        }
        else if (ratio  < 0.8f)
        {
            starCount = 2;
        }
        else if(ratio >= 0.8)
        {
            starCount = 3;
        }
        return starCount;
    }

    // DEBUG OUTPUT ///////////////////////////////////////////////////////////////////////
    // /////////////////////////////////////////////////////////////////////////////
    // ///////////////////////////////////////////////////////////////////////
    public override string ToString()
    {
        return string.Format("SongId = {0}, SongPartIndex = {1}, Score = {2}, EventsInPart = {3}, "
            + "StarCount = {4}, TotalCorrectlyPlayedEvents = {5}, part count = {6}, instrument = {7}",
            SongId, SongPartIndex, Score, EventsInPart, StarCount, TotalCorrectlyPlayedEvents, PartCount, SongInstrument);
    }

}

/// <summary>
/// this file has been created to handle the task progress list being empty or cache 
/// example: task_XXX.part_X and then the length is missing I cannot deserialize the entire list of skill data. 
/// This is required to null check the types before loading. 
/// Lengthy check but extensible to all songs. 
/// </summary>
public static class SkillDataUtility
{
    /// <summary>
    /// Holds played and archived records alike for every caller. Nothing removes duplicates.
    /// </summary>
    static List<SkillData> progress;

    /// <summary>
    /// runs when the this class is first loaded
    /// </summary>
    static SkillDataUtility()
    {
        progress = new List<SkillData>();
        ClearSkillDataList();
    }

    /// <summary>
    /// clears out the cache of the skill data
    /// </summary>
    public static void ClearSkillDataList()
    {
        progress.Clear();
    }

    /// <summary>
    /// populates the skill data from a syllabus
    /// </summary>
    public static void AddSkillDataFromSyllabus(Profile data)
    {
        // Cleared first, so a null or songless syllabus leaves the cache empty.
        ClearSkillDataList();

        if(data == null)
        {
            return;
        }

        // Layout is songs, then song id, then part index, then the fields, with stars read from
        // the innermost level.
        DictionaryData songs = data.CurrentSyllabusData.GetChild("songs");
        if (songs == null)
        {
            return;
        }
        foreach(KeyValuePair<string, object> song in songs)
        {
            DictionaryData songResults = songs.GetChild(song.Key);

            foreach(KeyValuePair<string, object> songResult in songResults)
            {
                DictionaryData songResultChild = songResults.GetChild(songResult.Key);

                // Missing stars count as 0, and those entries are skipped below.
                int stars = (int)songResultChild.GetLong("stars", 0L);

                if(stars <= 0)
                {
                    continue;
                }

                // Part keys must be integer strings or Convert throws FormatException. The score
                // is not known here, so it is recorded as 0.
                SkillData skillData = new SkillData(song.Key, Convert.ToInt32(songResult.Key), 0, stars);
                
                progress.Add(skillData);
            }
        }
    }

    /// <summary>
    /// adds a single score object to the cache
    /// </summary>
    public static void AddSingleSkillData(SkillData skillScore)
    {
        // No duplicate check. Several records for one part may coexist, and readers take the best
        // star count.
        progress.Add(skillScore);
    }

    /// <summary>
    /// Returns all score objects for the given song and part index
    /// </summary>
    public static List<SkillData> GetScoreObjectsFromSongWithPartIndex(string songId, int partIndex)
    {
        return progress.Where(score => score.SongId == songId).Where(item => item.SongPartIndex == partIndex).ToList();
    }

    /// <summary>
    /// <para> Returns the best star count for the given part of the song </para>
    /// </summary>

    public static int GetTotalStarsForSongWithPartIndex(string songId, int partIndex)
    {
        List<SkillData> skillData = GetScoreObjectsFromSongWithPartIndex(songId, partIndex);
        if (skillData.Count == 0)
        {
            return 0;
        }

        // The highest star count among the records, not a sum; 0 when there are none.
        return skillData.Max(score => score.StarCount);
    }


    /// <summary>
    /// Returns the best star count for each part of the song
    /// </summary>
    public static int[] GetStarsForSong(string songId)
    {
        List<SkillData> progressForSong = GetScoreObjectsFromSong(songId);
        if(progressForSong.Count == 0)
        {
            return new int[0];
        }

        int maxIndexOfParts = 0;
        
        foreach(SkillData skillData in progressForSong)
        {
            maxIndexOfParts = Math.Max(maxIndexOfParts, skillData.SongPartIndex);
        }

        // Length is the highest recorded part index plus one, and parts with no record read 0.
        // Example: records for parts 0 and 2 give [a, 0, c].
        return GetStarsForSongUsingCount(GetScoreObjectsFromSong(songId), maxIndexOfParts + 1);
    }

    /// <summary>
    /// Returns the list of stars from the count
    /// </summary>
    public static int[] GetStarsForSongUsingCount(string songId, int partCount)
    {
        return GetStarsForSongUsingCount(GetScoreObjectsFromSong(songId), partCount);
    }

    /// <summary>
    /// Simple helper to return a list of stars based on the skilldata
    /// </summary>
    private static int[] GetStarsForSongUsingCount(List<SkillData> progressByPart, int partCount)
    {
        // Part indices must not be negative. Records at or beyond partCount are dropped.
        int[] starsForSongs = new int[partCount];

        foreach(SkillData skilldata in progressByPart)
        {
            //skipped
            if (skilldata.SongPartIndex >= partCount)
            {
                continue;
            }

            // Keeps the best star count per part when a part has several records.
            starsForSongs[skilldata.SongPartIndex] = Math.Max(starsForSongs[skilldata.SongPartIndex], skilldata.StarCount);
        }

        return starsForSongs;
    }

    /// <summary>
    /// returns all score related to the song
    /// </summary>
    public static List<SkillData> GetScoreObjectsFromSong(string songId)
    {
        IEnumerable<SkillData> songList = progress.Where(score => score.SongId == songId);

        return songList.ToList();
    }

    /// <summary>
    /// returns all the songs and returns a songlist for setlist creation
    /// </summary>
    public static List<string> GetAllSongs()
    {
        IEnumerable<string> songList = progress.Select(score => score.SongId).Distinct();

        return songList.ToList();
    }

    /// <summary>
    /// returns if the song can be unlocked. 
    /// checks for 0 star song play
    /// </summary>
    public static bool CanSongBeUnlocked(string songId, int partIndex)
    {
        //return false if the first song 
        if(partIndex == 0)
        {
            // The first part is never unlockable through this check.
            return false;
        }

        //find all the songs previously played for that song
        List<SkillData> sdPreviousPart = SkillDataUtility.GetScoreObjectsFromSongWithPartIndex(songId, partIndex);

        //if there is a song played with that part index
        if(sdPreviousPart.Count > 0)
        {
            // A part that already has any record, even a zero-star one, is not unlockable.
            return false;
        }
        else
        {
            //song has not been played with the part index so check for the part before index
            List<SkillData> skillDataPreviousPart = SkillDataUtility.GetScoreObjectsFromSongWithPartIndex(songId, partIndex - 1);

            //from all the parts in the previous index, count if the starts is 0
            for(int i = 0; i < skillDataPreviousPart.Count; i++)
            {
                if(skillDataPreviousPart[i].StarCount > 0)
                {
                    return false;
                }
            }
        }

        // Also true when the previous part has no record at all, not only when all its records
        // have zero stars.
        return true;
    }
}
