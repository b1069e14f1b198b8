using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A task that plays one song of the syllabus ("play_song", "practice_song"): the song's id from the
/// task's "song" entry, the song itself from the loaded syllabus songs.
/// </summary>
public class SongTask : Task
{
    private Song song;

    public SongTask(Mission parentMission, string type, Dictionary<string, object> data) : base(parentMission, type, data)
    {
        SongId = ConversionHelper.Get<string>(data, "song", true, null);
        CurrentSongTaskData = new SongTaskData(data);
        genreVariants.Add(new GenreVariant(data));
        List<object> alternatives = ConversionHelper.Get<List<object>>(data, "alternative_songs", true, null);
        if (alternatives != null)
        {
            foreach (var alternative in alternatives)
            {
                var alternativeData = alternative as Dictionary<string, object>;
                if (alternativeData != null)
                {
                    genreVariants.Add(new GenreVariant(alternativeData));
                }
            }
        }
    }

    /// <summary>A task made around a song already at hand (a daily lesson playlist's song).</summary>
    public SongTask(Mission parentMission, string type, Dictionary<string, object> data, Song song) : this(parentMission, type, data)
    {
        this.song = song;
    }

    // The task's own song first, then its "alternative_songs": each with its song id, "genres" and play settings.
    private readonly List<GenreVariant> genreVariants = new List<GenreVariant>();

    /// <summary>
    /// Plays the variant of the task made for the genre (the first whose "genres" name it); without one the
    /// song stays as it is.
    /// </summary>
    public void SetGenre(Genre genre)
    {
        string genreName = GenreConverter.GenreToString(genre);
        GenreVariant variant = genreVariants.Find(v => v.SongId != null && v.Genres.Contains(genreName));
        if (variant == null)
        {
            return;
        }
        SongId = variant.SongId;
        CurrentSongTaskData = variant.Settings;
    }

    /// <summary>
    /// The variant made for the genre: an alternative song whose "genres" name it, else the task's own song
    /// when it names it (a song without genres counts for Genre.None). Unless exclusive, the task's own song
    /// stands in for any genre; exclusive and with no fitting variant, null.
    /// </summary>
    public GenreVariant GetExercise(Genre genre, bool exclusive)
    {
        string genreName = GenreConverter.GenreToString(genre);
        System.Predicate<GenreVariant> fits = v => v.Genres.Count == 0 ? genre == Genre.None : v.Genres.Contains(genreName);
        for (int i = 1; i < genreVariants.Count; i++)
        {
            if (fits(genreVariants[i]))
            {
                return genreVariants[i];
            }
        }
        return fits(genreVariants[0]) || !exclusive ? genreVariants[0] : null;
    }

    public string SongId { get; private set; }

    /// <summary>How the task's song is played (timing texts, ball bouncing, note durations).</summary>
    public SongTaskData CurrentSongTaskData { get; private set; }

    /// <summary>The song of the task among the syllabus songs; null while they are not loaded.</summary>
    public Song SongData
    {
        get
        {
            if (song == null || song.SongId != SongId)
            {
                song = SingletonBehaviour<SongDataManager>.Instance == null ? null : SingletonBehaviour<SongDataManager>.Instance.GetSyllabusSong(SongId);
            }
            return song;
        }
    }

    /// <summary>Songs of the start-up mission, and of tasks outside any mission, are free to play.</summary>
    public bool IsFreeSongTask
    {
        get { return ParentMission == null || ParentMission.Syllabus.StartUpMission == ParentMission; }
    }

    /// <summary>True when the task's song is licensed content.</summary>
    public bool IsLicensedContentIncluded
    {
        get { return SongData != null && SongData.SongMeta != null && SongData.SongMeta.IsLicensed; }
    }

    /// <summary>
    /// The task's progress from its song's parts, each at its best (the profile's stars or the plays just made):
    /// completion is the share of the parts that have a star, the stars those of the weakest part (0 while no
    /// part has one). Part stars 3,2,0 give completion 2/3 and 0 stars; 3,2,3 give completion 1 and 2 stars.
    /// </summary>
    public void UpdateProgress(List<SongPlayInformation> plays)
    {
        int partCount = SongData == null || SongData.AuxData == null ? 0 : SongData.AuxData.PartCount;
        if (partCount == 0)
        {
            return;
        }
        int completedParts = 0;
        int minimumStars = 4;
        for (int part = 0; part < partCount; part++)
        {
            int stars = SongProgress.GetPartStars(SongId, part);
            foreach (var play in plays.FindAll(p => p.SongId == SongId && p.SongPartIndex == part))
            {
                stars = Mathf.Max(stars, play.StarCount);
            }
            if (stars > 0)
            {
                completedParts++;
            }
            minimumStars = Mathf.Min(minimumStars, stars);
        }
        SetTaskStatus((float)completedParts / partCount, completedParts > 0 ? minimumStars : 0);
    }

    /// <summary>Keeps progress read from the profile in range: completion 0 to 1, 0 to 4 stars (4 is gold).</summary>
    public void AdjustLoadedProgress(ref float completion, ref int stars)
    {
        completion = Mathf.Clamp01(completion);
        stars = Mathf.Clamp(stars, 0, 4);
    }

    /// <summary>One song the task may play: its own or one of its "alternative_songs".</summary>
    public class GenreVariant
    {
        public GenreVariant(Dictionary<string, object> data)
        {
            SongId = ConversionHelper.Get<string>(data, "song", true, null);
            List<object> genres = ConversionHelper.Get<List<object>>(data, "genres", true, null);
            Genres = genres == null ? new List<string>() : genres.ConvertAll(genre => genre as string);
            Settings = new SongTaskData(data);
        }

        public string SongId { get; private set; }
        public List<string> Genres { get; private set; }
        public SongTaskData Settings { get; private set; }
    }

    /// <summary>
    /// The play settings of a song task: "timingTexts" ("beginner" gives the gentle texts),
    /// "disableBallBouncingBeforeSongStart" and "enableNoteDurationVisualisation" (on when 1).
    /// </summary>
    public class SongTaskData
    {
        public SongTaskData(Dictionary<string, object> data)
        {
            UseGentleTimingTexts = ConversionHelper.Get<string>(data, "timingTexts", true, null) == "beginner";
            IsBallBouncingBeforeSongDisabled = ConversionHelper.Get<int>(data, "disableBallBouncingBeforeSongStart", true, 0) == 1;
            IsNoteDurationVisualisationEnabled = ConversionHelper.Get<int>(data, "enableNoteDurationVisualisation", true, 0) == 1;
        }

        public bool UseGentleTimingTexts { get; private set; }

        public bool IsBallBouncingBeforeSongDisabled { get; private set; }

        public bool IsNoteDurationVisualisationEnabled { get; private set; }
    }
}
