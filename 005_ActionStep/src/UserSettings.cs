using UnityEngine;

/// <summary>
/// The player's own settings kept on the device: the music genre chosen for the syllabus songs (the
/// mission pages show each song task in it), in PlayerPrefs "genre".
/// </summary>
public static class UserSettings
{
    private const string GenreKey = "genre";

    public static Genre Genre
    {
        get { return (Genre)PlayerPrefs.GetInt(GenreKey, (int)Genre.None); }
        set { PlayerPrefs.SetInt(GenreKey, (int)value); }
    }
}
