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
    }

    public string SongId { get; private set; }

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

    /// <summary>Keeps progress read from the profile in range: completion 0 to 1, 0 to 4 stars (4 is gold).</summary>
    public void AdjustLoadedProgress(ref float completion, ref int stars)
    {
        completion = Mathf.Clamp01(completion);
        stars = Mathf.Clamp(stars, 0, 4);
    }
}
