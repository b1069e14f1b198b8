/*
 * Holds the app's catalog of syllabus and skill-test songs plus the user's favorited song ids, and
 * decides whether a song may be played. ParseAndUpdateSyllabusSongs takes a list of raw JSON-like
 * dictionaries and runs each through ParseSongDataFromDictionary. It splits the results by song
 * type into two lists, swaps them in, then refreshes favorites from MusicLibraryDownloader.
 * Parsing is static, so other code can turn one dictionary into a SongData without touching
 * instance state. Playability comes from static checks that combine development mode, the current
 * profile's subscription and each song's availability.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using Privaren.Analysis;

/// <summary>
/// Singleton component; both song lists exist from Awake onward and are replaced as a whole by
/// ParseAndUpdateSyllabusSongs.
/// </summary>
public class SongDataManager : SingletonBehaviour<SongDataManager> {
	/// <summary>
	/// List of song data. These are songs from the Syllabus, i.e. Instrument-specific songs to learn.
	/// SongData is like the catalog entry information, i.e. Artist, Title, Category and Level.
	/// </summary>
	private List<SongData> sillabusSongs;
	/// <summary>
	/// Songs whose Type is PrivarenSkilltestSong, kept apart from the syllabus list; GetSong does
	/// not search this list.
	/// </summary>
	private List<SongData> skilltestSongs;

	/// <summary>
	/// Keys are favorited song ids; only key presence is checked, and every value stored here is
	/// true.
	/// </summary>
	private Dictionary<string, bool> favoritedSongs = new Dictionary<string, bool>();

	/// <summary>
	/// Song ids that IsFreeSong treats as free whatever their Availability or ownership.
	/// </summary>
	static string[] freeToPlaySongIds =
		new string[]
	{
		"5391c99d7cef0c310d14ec45",
		"53aa82357cef0c1569bab410",
		"5409b97d7cef0c5084f8800b",
	};

	/// <summary>
	/// Start with empty lists so the properties and GetSong work before any song data has arrived.
	/// </summary>
	private void Awake() {
		sillabusSongs = new List<SongData>();
		skilltestSongs = new List<SongData>();

		RegisterSingleton ();
	}

	private void OnDestroy() {
		UnregisterSingleton ();
	}

	// IMPORTANT: This will replace the internal lists of songs.
	// DO NOT CALL unless you really mean to replace all songs and that they REALLY were downloaded and are up to date.
	public void ParseAndUpdateSyllabusSongs(List<object> songs) {
		// Parsing fills fresh lists that are assigned only afterwards, so code still holding the
		// previous list objects keeps their old contents instead of seeing a half-filled list.
		List<SongData> parsedSongs = new List<SongData>();
		List<SongData> skiltestSongs = new List<SongData>();

		ParseSongs(songs, parsedSongs, skiltestSongs);

		sillabusSongs = parsedSongs;
		this.skilltestSongs = skiltestSongs;

		// Favorites are refetched on every replacement; the fetch completes in a callback, so
		// IsSongFavorited reports the previous set until that callback runs.
		UpdateFavoriteSongs();
	}

	/// <summary>
	/// Each entry is filtered and routed. Non-dictionary entries are logged and skipped, and on
	/// guitar only MXL songs are kept. Skill-test songs go to skillTest, or are dropped when it is
	/// null, and every other song goes to addTo. An exception while handling one entry drops only
	/// that entry, with nothing logged.
	/// </summary>
	static void ParseSongs(List<object> songsArray, List<SongData> addTo, List<SongData> skillTest = null) {
		// Read once per call, so the whole batch is filtered against the same instrument.
		bool showOnlyEfSongs = (ProfileManager.CurrentInstrument == Instrument.GUITAR);

		foreach (object entry in songsArray) {
			try {
				Dictionary<string, object> entryDict = entry as Dictionary<string, object>;

				// Discard songs that are not well formed
				if (entryDict == null) {
					Debug.LogError ("Invalid song: " + entry.ToString ());
					continue;
				}

                var song = SongDataManager.ParseSongDataFromDictionary(entryDict);
                // The category is passed through CategoryNameMapping before the song is stored, so
                // stored songs carry the mapped name.
                song.Category = CategoryNameMapping.MapNativeNameToName(song.Category);

                // remove songs without chord analysis if required
                if (showOnlyEfSongs)
                {
                    if (song.EFType != SongData.EFTypeValue.MXL) {
						continue;
					}
				}

                if (song.Type != SongData.SongDataType.PrivarenSkilltestSong)
                {
                    addTo.Add(song);
                }
                else if(skillTest != null)
                {
                    // store skillTest songs to separate list
                    skillTest.Add(song);
                }
			} catch (Exception) {}
		}
	}

    /// <summary>
    /// Builds one SongData from a server dictionary. Scalar fields are read through JsonHelper.Get
    /// with a default for each field. Optional sections (owner, audio_link, gpMetadata, ef_type,
    /// alignment, auxdata) are applied only when their key is present. A malformed or unknown audio
    /// link is logged rather than thrown.
    /// </summary>
    public static SongData ParseSongDataFromDictionary(Dictionary<string, object> songDict)
    {
        // Required properties (should not be null)
        string songId = Helpers.JsonHelper.Get<string>(songDict, "_id", false, null);
        // The audio flag is only the starting value of ContainsAudio; a valid audio_link below
        // overrides it.
        bool containsAudio = Helpers.JsonHelper.Get<bool>(songDict, "audio", false, false);

        SongData song = new SongData(songId, containsAudio);
        song.Title = Helpers.JsonHelper.Get<string>(songDict, "title", requireValidValue: true, defaultValue: null);
        song.Artist = Helpers.JsonHelper.Get<string>(songDict, "artist", requireValidValue: true, defaultValue: null);
        song.Category = Helpers.JsonHelper.Get<string>(songDict, "category", requireValidValue: true, defaultValue: null);
        song.ExerciseTrackId = Helpers.JsonHelper.Get<int>(songDict, "gp_track", requireValidValue: false, defaultValue: 0);
        // Level is read as a float and truncated toward zero by the cast, so 2.9 becomes level 2.
        song.Level = (int)Helpers.JsonHelper.Get<float>(songDict, "level", false, 0);
        // Type and strumming are raw integers cast to enums, so the default 0 becomes each enum's
        // zero value.
        song.Type = (SongData.SongDataType)Helpers.JsonHelper.Get<int>(songDict, "type", requireValidValue: false, defaultValue: 0);
        song.Instrument = InstrumentEx.Parse(Helpers.JsonHelper.Get<string>(songDict, "instrument", requireValidValue: true, defaultValue: null));
        song.StrummingDisplayMode = (StrummingDisplayMode)Helpers.JsonHelper.Get<int>(songDict, "strumming", requireValidValue:true, defaultValue: 0);

        // "owner" is the user Id
        if (songDict.ContainsKey("owner"))
        {
            // owner_username is read only when owner is present; a username without an owner is
            // ignored.
            song.OwnerUserId = Helpers.JsonHelper.Get<string>(songDict, "owner", requireValidValue: true, defaultValue: null);
            if (songDict.ContainsKey("owner_username")) 
            {
                song.OwnerUserName = Helpers.JsonHelper.Get<string>(songDict, "owner_username", requireValidValue: true, defaultValue: null);
            }
        }

        song.PublicSong = Helpers.JsonHelper.Get<bool>(songDict, "public", requireValidValue: true, defaultValue: false);

        // Optional properties (can be null or empty)
        // "audio_link": { "type": string (e.g. "soundcloud"), "url": string }
        if (songDict.ContainsKey("audio_link"))
        {
            var songAudioLinkEntry = songDict["audio_link"] as Dictionary<string, object>;

            // A link must be a dictionary with both url and type keys; otherwise it is only
            // logged, and the song keeps the ContainsAudio value from the audio flag.
            if (songAudioLinkEntry == null || !songAudioLinkEntry.ContainsKey("url") || !songAudioLinkEntry.ContainsKey("type"))
            {
                UnityEngine.Debug.LogWarning("Invalid song audio link structure in song: " + songId);
            }
            else
            {
                var songAudioType = songAudioLinkEntry["type"] as string;
                var songAudioUrl = songAudioLinkEntry["url"] as string;

                if (string.IsNullOrEmpty(songAudioType) || string.IsNullOrEmpty(songAudioUrl))
                {
                    UnityEngine.Debug.LogWarning("Song audio link has invalid fields: " + songId);
                }
                else if (songAudioType == "soundcloud")
                {
                    song.ContainsAudio = true;
                    song.SongAudioLink = new SongAudioLink()
                    {
                        AudioURL = songAudioUrl,
                        AudioUrlType = SongAudioLink.AudioUrlTypes.SoundCloud
                    };
                }
                else if (songAudioType == "compressedaudiofile")
                {
                    song.ContainsAudio = true;
                    song.SongAudioLink = new SongAudioLink()
                    {
                        AudioURL = songAudioUrl,
                        AudioUrlType = SongAudioLink.AudioUrlTypes.CompressedAudioFile
                    };
                }
                else
                {
                    // Unknown types keep the URL with an Unsupported marker but clear
                    // ContainsAudio, so LoadAudioFile will not try to download it.
                    UnityEngine.Debug.LogWarning("Song audio link has unsupported type: " + songAudioType + " in song: " + songId);
                    song.ContainsAudio = false;
                    song.SongAudioLink = new SongAudioLink()
                    {
                        AudioURL = songAudioUrl,
                        AudioUrlType = SongAudioLink.AudioUrlTypes.Unsupported
                    };
                }
            }
        }

        // Any exception while reading tuning or capo, including a missing stringTuning list, is
        // logged and leaves this block's metadata unset.
        var meta = Helpers.JsonHelper.Get<Dictionary<string, object>>(songDict, "gpMetadata", requireValidValue: true, defaultValue: null);
        if (meta != null)
        {
            try
            {
                var stringTuning = Helpers.JsonHelper.Get<List<object>>(meta, "stringTuning", requireValidValue: false, defaultValue: null);

                sbyte[] tuning = new sbyte[stringTuning.Count];
                for (int i = 0; i < stringTuning.Count; ++i)
                {
                    tuning[i] = Helpers.JsonHelper.Get<sbyte>(stringTuning[i], requireValidValue: false, defaultValue: 0);
                }
                song.SongMeta = new SongMetaData();
                song.SongMeta.Tuning = tuning;
                song.SongMeta.Capo = Helpers.JsonHelper.Get<int>(meta, "capoHeight", requireValidValue: false, defaultValue: (int)0);
            }
            catch (Exception e)
            {
                Debug.LogWarning("There was an exception while reading gpMetadata on song " + songId + ": " + e);
            }
        }

        if (songDict.ContainsKey("ef_type"))
        {
            string efType = Helpers.JsonHelper.Get<string>(songDict, "ef_type", requireValidValue: true, defaultValue: null);
            // Only the exact value mxl marks the song; anything else leaves EFType at its default,
            // and ParseSongs filters such songs out on guitar.
            if (efType == "mxl")
            {
                song.EFType = SongData.EFTypeValue.MXL;
            }
        }

        if (songDict.ContainsKey("alignment"))
        {
            song.UpdateMusicPlangRecommendations(Helpers.JsonHelper.Get<Dictionary<string, System.Object>>(songDict, "alignment", requireValidValue: false, defaultValue: null));
        }

        // meta - added for personal songs
        song.SongMeta = new SongMetaData(songDict);

        var auxData = Helpers.JsonHelper.Get<Dictionary<string, object>>(songDict, "auxdata", requireValidValue: true, defaultValue: null);
        // PartCount is set only when auxdata holds a part_count key.
        if (auxData != null && auxData.ContainsKey("part_count"))
        {
            song.AuxData.PartCount = Helpers.JsonHelper.Get<int>(auxData, "part_count", requireValidValue: false, defaultValue: 0);
        }

        return song;
    }

    public List<SongData> SyllabusSongs {
		get { return sillabusSongs; }
	}

    public List<SongData> SkilltestSongs
    {
        get { return skilltestSongs; }
    }

    /// <summary>
    /// Linear search over syllabus songs only; skill-test songs and unknown ids give null, and the
    /// first match wins if ids repeat.
    /// </summary>
    public SongData GetSong(string songId) {
		foreach (SongData song in sillabusSongs) {
			if (song.SongId == songId) {
				return song;
			}
		}

		return null;
	}

    /// <summary>
    /// True only on standalone Linux for YouTube links; every other platform or link type counts as
    /// supported.
    /// </summary>
    public static bool IsUnsupportedYouTubeSong(SongData song) {
        if (PlatformDefines.StandaloneLinux && song.SongAudioLink.AudioUrlType == SongAudioLink.AudioUrlTypes.YouTube)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks run in order: development mode, missing profile, full subscription, then per-song
    /// free status. The first check that passes allows play.
    /// </summary>
    public static bool IsUserAllowedToPlaySong(SongData song) 
    {
        if (DevelopmentSettings.DevelopmentMode)
        {
            return true;
        }

        Profile profile = ProfileManager.Instance.Current;

        // If profile is null, we have no way of knowing the privileges of the user, and
        // that can happen if user has played before without logging in.
        if (profile == null)
        {
            return true;
        }

        if (profile.HasFullSubscription())
        {
            return true;
        }

        return IsFreeSong(song);
    }

    /// <summary>
    /// A song is free if it is marked Free, if it is neither Premium nor a user song, or if its id
    /// is in freeToPlaySongIds. For example, a user song whose availability is neither Free nor
    /// Premium is not free unless its id is listed.
    /// </summary>
    public static bool IsFreeSong(SongData song) 
    {
        var userSongLicencingCheck =
            song.Availability == SongData.AvailabilityType.Free ||
            (song.Availability != SongData.AvailabilityType.Premium && !song.IsUserSong);

        var originalFreeSong = System.Linq.Enumerable.Contains(freeToPlaySongIds, song.SongId);

        var result = userSongLicencingCheck || originalFreeSong;

        return result;
    }

	/// <summary>
	/// Status is keyed by id, so separate SongData objects with the same id share it.
	/// </summary>
	public bool IsSongFavorited(SongData song) {
		return favoritedSongs.ContainsKey (song.SongId);
	}

	/// <summary>
	/// Favoriting stores the id with true, and unfavoriting an id that is present removes it.
	/// </summary>
	public void SetFavoriteSongStatus(SongData song, bool isFavorite) {
		if (!isFavorite && favoritedSongs.ContainsKey(song.SongId)) {
			favoritedSongs.Remove(song.SongId);
		} else {
			favoritedSongs[song.SongId] = true;
		}
	}

	/// <summary>
	/// Asks MusicLibraryDownloader for the favorite ids. A null result schedules another attempt
	/// after 5 seconds, and this repeats until a list arrives.
	/// </summary>
	private void UpdateFavoriteSongs() {
		MusicLibraryDownloader.GetFavoriteSongIds ((List<string> favoriteSongIds) => {
			if(favoriteSongIds == null) {
				DelayComponent.CallAfter(this, 5f, UpdateFavoriteSongs);
				return;
			}

			// The fetched list replaces the whole dictionary, so entries added through
			// SetFavoriteSongStatus before the callback are discarded. The list must not repeat an
			// id, as ToDictionary throws on duplicate keys.
			favoritedSongs = favoriteSongIds.ToDictionary((arg) => arg, (arg) => true);
		});
	}

}
