/*
 * Keeps one genre per instrument in player prefs, under "Genre" plus the current instrument's
 * display string, and an entry that was never set reads as Genre.None.
 */
using System.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UniRx;
using Zenject;

public static class GenrePreferences
{
    private const string GenreKeyPrefix = "Genre";
    private const Genre DefaultGenre = Genre.None;
    
    public static Genre Genre
    {
        get
        {
            var genre = DefaultGenre;

            var storedGenre = new PlayerPref<Genre>(GenreKeyPrefix + ProfileManager.CurrentInstrument.DisplayString(), DefaultGenre);

            if (storedGenre.IsSet)
            {
                genre = storedGenre.Value;
            }

            return genre;
        }
        set
        {
            var storedGenre = new PlayerPref<Genre>(GenreKeyPrefix + ProfileManager.CurrentInstrument.DisplayString(), DefaultGenre);

            // Once a genre is saved, writing None is ignored, so the stored choice cannot be
            // cleared back to the default through this setter.
            if (storedGenre.IsSet && value == DefaultGenre)
            {
                return;
            }

            storedGenre.Value = value;
        }
    }
}
