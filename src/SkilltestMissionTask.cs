/*
 * Picks a random skill-test song for this task's level and its parent mission's category, then
 * asks the song loader to play it. StartSkilltestSong selects again on each call, so Song can
 * change between calls. When nothing matches, Song is left null and a warning is logged instead.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SkilltestMissionTask : Task
{
    public SkilltestMissionTask(Mission mission, string type, Dictionary<string, object> data) : base(mission, type, data)
    {

    }

    public Song Song { get; private set; }

    public string Category
    {
        get
        {
            // Recomputed from the parent mission on every read, so song matching compares against
            // the formatted category name rather than the mission's own value.
            return StringFormatter.GetCategoryName(ParentMission.Category);
        }
    }

    private void SelectSkilltestSong()
    {
        List<Song> songs = SongDataManager.Instance.SkilltestSongs;
        List<Song> categoryLevelSpecificSongs = new List<Song>();
        for (int i = 0; i < songs.Count; i++)
        {
            if (songs[i].Category.Equals(Category, StringComparison.CurrentCultureIgnoreCase) && songs[i].Level == Level)
            {
                categoryLevelSpecificSongs.Add(songs[i]);
            }
        }

        if (categoryLevelSpecificSongs.Count > 0)
        {
            // The integer overload of Range excludes its maximum, so the index stays within 0 to
            // Count - 1.
            int randomSongNumber = UnityEngine.Random.Range(0, categoryLevelSpecificSongs.Count);
            Song = categoryLevelSpecificSongs[randomSongNumber];
        }
        else
        {
            Song = null;
        }
    }

    public void StartSkilltestSong()
    {
        SelectSkilltestSong();

        if (Song == null)
        {
            Debug.LogWarning("Could not get skill test song for category " + Category + ", level = " + Level);
            return;
        }

        SongLoader.PlaySong(Song);
    }
}
