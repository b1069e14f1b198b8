using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;
using SongType = Song.SongType;
using EditorFileType = Song.EditableFormatType;
using PublicAvailability = Song.AvailabilityType;
using AudioUrlType = SongAudioLink.AudioLinkType;
using StageInfo = DailyLesson;
using CategoryNames = StringFormatter;

/// <summary>
/// Class for loading songs and retrieving data related to them
/// </summary>
public class SongDataManager : SingletonBehaviour<SongDataManager>
{
    /// <summary>
    /// Parsed lists are never null after Awake; a failed or empty parse leaves them empty, not
    /// null.
    /// </summary>
    private List<Song> syllabusSongs;
    private List<Song> skilltestSongs;
    /// <summary>
    /// Songs with these ids count as free even when their availability is Premium or they are
    /// licensed, because IsFreeSong checks this list first.
    /// </summary>
    private static readonly string[] freeToPlaySongIds = {"5391c99d7cef0c310d14ec45", "53aa82357cef0c1569bab410", "5409b97d7cef0c5084f8800b"};

    void Awake()
    {
        syllabusSongs = new List<Song>();
        skilltestSongs = new List<Song>();
        RegisterSingleton();
    }

    void OnDestroy()
    {
        UnregisterSingleton();
    }

    /// <summary>
    /// Parses and updates the general syllabus songs available from network
    /// </summary>
    /// <param name="rawSongs">
    /// Raw songs dictionaries
    /// </param>
    public void ParseAndUpdateSyllabusSongs(List<object> rawSongs)
    {
        // Parse into new lists and swap them in afterwards, so the cached lists never hold a
        // partly parsed result.
        var songs     = new List<Song>();
        var skilltest = new List<Song>();

        ParseSongs(rawSongs, songs, skilltest);

        syllabusSongs = songs;
        skilltestSongs = skilltest;

        UpdateFavoriteSongs();
    }

    /// <summary>
    /// Each item gets its own try block, so one entry that fails to convert is skipped without a
    /// log, while the rest still load.
    /// </summary>
    private static void ParseSongs(List<object> rawSongs, List<Song> normalSongs, List<Song> skilltestSongs = null)
    {
        // On guitar, only songs whose editor file type is MXL are kept; any other song is left out
        // of both lists.
        var isGuitar = ProfileManager.CurrentInstrument == Instrument.Guitar;

        foreach(var item in rawSongs)
        {
            try
            {
                var dictSongs = item as Dictionary<string,object>;

                if (dictSongs == null)
                {
                    Debug.LogError("Invalid song: "+ item);
                    continue;
                }

                var song  = ParseSongDataFromDictionary(dictSongs);

                song.Category = CategoryNames.GetCategoryName(song.Category);

                if (isGuitar && song.EFType != EditorFileType.MXL)
                {
                    continue;
                }

                // Skilltest songs never reach normalSongs; when no skilltest list is passed, they
                // are dropped.
                if (song.Type != SongType.PrivarenSkilltestSong)
                    normalSongs.Add(song);
                else
                    if (skilltestSongs != null) skilltestSongs.Add(song);
            }
            catch (System.Exception)
            {
            }
        }
    }

    public static Song ParseSongDataFromDictionary(Dictionary<string, object> songObject)
    {
        // Round-trips through JObject so Json.NET maps the dictionary keys onto Song's properties.
        var jObject = Newtonsoft.Json.Linq.JObject.FromObject(songObject);
        return jObject.ToObject<Song>();
    }

    /// <summary>
    /// Returns the currently cached syllabus songs
    /// </summary>
    public List<Song> SyllabusSongs
    {
        get
        {
            return syllabusSongs;
        }
    }

    /// <summary>
    /// Returns the currently cached skilltest songs
    /// </summary>
    public List<Song> SkilltestSongs
    {
        get
        {
            return skilltestSongs;
        }
    }

    /// <summary>
    /// Linear search that returns the first match, or null when the id is not in the cached list.
    /// </summary>
    public Song GetSyllabusSong(string songId)
    {
        foreach (Song song in syllabusSongs)
        {
            if (song.SongId == songId)
            {
                return song;
            }
        }
        return null;
    }

    /// <summary>
    /// A cached song by id: a syllabus song, else a skill-test song, else null.
    /// </summary>
    public Song GetSong(string songId)
    {
        Song song = GetSyllabusSong(songId);
        if (song != null)
        {
            return song;
        }
        foreach (Song skilltestSong in skilltestSongs)
        {
            if (skilltestSong.SongId == songId)
            {
                return skilltestSong;
            }
        }
        return null;
    }

    /// <summary>
    /// A song by id for a caller that can wait: the cached song when there is one, else the song
    /// fetched from the server ("/songs/{id}"). The callback gets null when the song cannot be had.
    /// </summary>
    public void GetSongDataWithID(string songId, System.Action<Song> callback)
    {
        Song cached = GetSong(songId);
        if (cached != null)
        {
            callback(cached);
            return;
        }
        var request = new ApiRequest("/songs/" + songId, BestHTTP.HTTPMethods.Post);
        request.Execute<Song>(response => callback(response.IsSuccess ? response.Data : null));
    }

    /// <summary>
    /// Determine if a song is unsupported by the platform.
    /// </summary>
    /// <param name="song">Song to test.</param>
    /// <returns>True if <paramref name="song"/> cannot be played on the platform.</returns>
    public static bool IsUnsupportedYouTubeSong(Song song)
    {
        return (PlatformDefines.StandaloneLinux && song.SongAudioLink.AudioUrlType == AudioUrlType.YouTube);

    }

    /// <summary>
    /// Determines wheter the current user is allowed to play the given song.
    /// </summary>
    /// <param name="song">The song to check</param>
    /// <returns>True if the user is allowed to play the song, false otherwise.</returns>
    public static bool IsUserAllowedToPlaySong(Song song)
    {
        // Development mode, or an unlicensed song while a stage runs, is allowed before any
        // profile or subscription check.
        if (PrivarenSettings.DevelopmentMode || (StageInfo.IsStageRunning && !song.SongMeta.IsLicensed))
        {
            return true;
        }

        Profile profile = SingletonBehaviour<ProfileManager>.Instance.Current;

        // With no current profile, every song is allowed.
        if (profile == null)
        {
            return true;
        }

        // Licensed songs depend only on LicensedContent, other songs only on IsPremiumActive; either way
        // the free-song rules are the last resort.
        if (song.SongMeta.IsLicensed)
        {
            if (SingletonBehaviour<ProfileManager>.Instance.Current.Subscription.LicensedContent)
            {
                return true;
            }
        }
        else
        {
            if (profile.Subscription.IsPremiumActive())
            {
                return true;
            }
        }

        return IsFreeSong(song);
    }

    public static bool IsFreeSong(Song song)
    {
        // A song that is neither Premium nor licensed is free, whatever else its availability
        // says.
        if (song.Availability == PublicAvailability.Free || freeToPlaySongIds.Contains(song.SongId))
        {
            return true;
        }

        if (song.Availability == PublicAvailability.Premium || song.SongMeta.IsLicensed)
        {
            return false;
        }

        return true;
    }

    public static bool IsLicensedSongFeatureAvailable()
    {
        return VariableDeclarations.Retention.LicensedSongs && LicensedPremiumMenuPage.LicensedContentPlansSupported();
    }

    public bool IsSongFavorited(Song song)
    {
        // Presence of the key alone marks a favourite; the stored value is always true.
        return favoritedSongs.ContainsKey(song.SongId);
    }

    /// <summary>The same favourite check for a song known only by its catalogue info.</summary>
    public bool IsSongFavorited(SongInfo song)
    {
        return favoritedSongs.ContainsKey(song.SongId);
    }

    public void SetFavoriteSongStatus(Song song, bool isFavorite)
    {
        if (!isFavorite)
        {
            favoritedSongs.Remove(song.SongId);
        }
        else
        {
            // A fetch that completes after this call replaces the whole dictionary and discards
            // this change.
            favoritedSongs[song.SongId] = true;
        }
    }

    private Dictionary<string, bool> favoritedSongs = new Dictionary<string, bool>();

    private void UpdateFavoriteSongs()
    {
        // Fetch favorite songs from server then build dictionary from result
        // The dictionary doesn't need bool value because it can be deduced after object is created
        // This way favoritedSongs.ContainsKey() check can be used to verify song is favorited
        YmApiDataModelsQueries.UserFavorites((List<string> favoriteSongIds) =>
        {
            // Retries every 5 units of DelayedCall's delay for as long as the request keeps
            // failing, with no limit.
            if (favoriteSongIds == null)
            {
                // request failed, retry after timer
                CoroutineExtensions.SafelyStartDelayedCoroutine(this, 5, UpdateFavoriteSongs);
            }
            else
            {
                // convert list to dictionary using LINQ where list item becomes the Key and Value is always true
                favoritedSongs = favoriteSongIds.ToDictionary(x => x, x => true);
            }
        });

    }
}
