using UnityEngine;
using System.Collections.Generic;

//this is the mission for the skill test songs
public class SkillTestMissionV2 : HomeworkSongMission
{


    public SkillTestMissionV2(ODataObject skillTestData, string displayName, Dictionary<string, object> child) :base(skillTestData, displayName, child)
    {
    }

    /// <summary>
    /// Null until a song is picked, and reset to null when no song matches.
    /// </summary>
    public SongMetadata Song { get; private set; }

    public string Category
    {
        get
        {
            return CategoryUtility.GetSkillTestCategory(ParentMission.Category);
        }
    }

    //pick a random skill test song for the current mission
    private void PlaySkillTestSong()
    {
        List<SongMetadata> skilltestSongs = SongDataManager.Instance.SkilltestSongs;
        List<SongMetadata> songs = new List<SongMetadata>();


        //add all the skill test songs with the same category and level and then randomize
        //across all the streams
        for (int i = 0; i < skilltestSongs.Count; i++)
        {
            // Category matches ignoring case under the current culture. Level must match exactly.
            if (skilltestSongs[i].Category.Equals(Category, System.StringComparison.CurrentCultureIgnoreCase) && skilltestSongs[i].Level == Level)
            {
                songs.Add(skilltestSongs[i]);
            }
        }

        if (songs.Count > 0)
        {
            // The int overload excludes the upper bound, so the index stays within the list.
            int rnd = Random.Range(0, songs.Count);
            Song = songs[rnd];
        }
        else
        {
            Song = null;
        }
    }


    public void PlaySkillTestSongForHomework()
    {
        // Picks afresh on every call, so repeated calls may play different songs.
        PlaySkillTestSong();
        if( Song == null)
        {
            Debug.LogWarning("Could not get skill test song for category " + Category + ", level = " + Level);
            return;
        }

        MainMenuFlowManager.PlaySong(Song, null, false, false, false);
    }
}
