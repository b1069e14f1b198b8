/*
 * Stores the chosen genre in player prefs under a separate key for each current instrument,
 * returning None when nothing is stored.
 */
using UnityEngine;

public static class UserData
{
    const string GenrePreferenceKey = "Genre";

    public static Genre Genre
    {
        get
        {
            var genre = Genre.None;

            var genreSetting = new PlayerPref<Genre>(GenrePreferenceKey + InstrumentEx.DisplayString(ProfileManager.CurrentInstrument), Genre.None);
            if (genreSetting.IsSet)
            {
                genre = genreSetting.Value;
            }

            return genre;
        }

        set
        {
            var genreSetting = new PlayerPref<Genre>(GenrePreferenceKey + InstrumentEx.DisplayString(ProfileManager.CurrentInstrument), Genre.None);
            // Once a genre is stored, setting None is ignored, so the stored genre cannot be
            // cleared back to None.
            if (genreSetting.IsSet && value == Genre.None)
            {
                return;
            }
            genreSetting.Value = value;
        }
    }
}
