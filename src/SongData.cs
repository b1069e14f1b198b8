using System;
using System.Collections.Generic;
using Privaren;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MusicRepresentations;
using MusicScore;

/// <summary>
/// Parsed score plus song settings copied at construction. Later edits to the Song do not
/// change these fields.
/// </summary>
public class SongData : IContentData, IRateable, IPropertyChangedNotifier
{
	public readonly Song Song;
	public readonly Score Score;
	public readonly IGpLyrics GpLyrics;
	public readonly int ExerciseTrackId;
	public readonly StrummingDisplayMode StrummingDisplayMode;
	public readonly AlignmentMetaData AlignmentMetaDataInfo;
	/// <summary>
	/// Built once in the constructor from the alignment data and exercise track captured there.
	/// </summary>
	public readonly List<MusicScoreTimeSection> IncompleteTimeSections;

	private ChordChartMenuPage.MusicData chordChartData = null;
	/// <summary>
	/// A separate flag, so a null result is cached too and GetMusicData is called at most once.
	/// </summary>
	private bool chordChartDataLoaded = false;

	public SongData(Song song, Score score, IGpLyrics gpLyrics = null) {
		Song = song;
		GpLyrics = gpLyrics;
		Score = score;
		ExerciseTrackId = song.ExerciseTrackId;
		StrummingDisplayMode = song.StrummingDisplayMode;
		AlignmentMetaDataInfo = song.AlignmentMetaDataInfo;
		IncompleteTimeSections = score.CreateTimeSections(song.AlignmentMetaDataInfo, song.ExerciseTrackId);
	}

	// The song's own fields, read through the song this data was built from.
	public string SongId { get { return Song.SongId; } set { Song.SongId = value; } }
	public string ParentSongId { get { return Song.ParentSongId; } set { Song.ParentSongId = value; } }
	public string Title { get { return Song.Title; } set { Song.Title = value; } }
	public string Artist { get { return Song.Artist; } set { Song.Artist = value; } }
	public string Category { get { return Song.Category; } set { Song.Category = value; } }
	public int Level { get { return Song.Level; } set { Song.Level = value; } }
	public string OwnerUserId { get { return Song.OwnerUserId; } set { Song.OwnerUserId = value; } }
	public string OwnerUserName { get { return Song.OwnerUserName; } set { Song.OwnerUserName = value; } }
	public PublicUserInfo OwnerData { get { return Song.OwnerData; } set { Song.OwnerData = value; } }
	public Song.SongType Type { get { return Song.Type; } set { Song.Type = value; } }
	public Instrument Instrument { get { return Song.Instrument; } set { Song.Instrument = value; } }
	public bool ContainsAudio { get { return Song.ContainsAudio; } set { Song.ContainsAudio = value; } }
	public SongAudioLink SongAudioLink { get { return Song.SongAudioLink; } set { Song.SongAudioLink = value; } }
	public Song.EditableFormatType EFType { get { return Song.EFType; } set { Song.EFType = value; } }
	public bool PublicSong { get { return Song.PublicSong; } set { Song.PublicSong = value; } }
	public Song.AvailabilityType Availability { get { return Song.Availability; } set { Song.Availability = value; } }
	public bool CopyAllowed { get { return Song.CopyAllowed; } set { Song.CopyAllowed = value; } }
	public bool IsCommunityEditable { get { return Song.IsCommunityEditable; } set { Song.IsCommunityEditable = value; } }
	public Song.SongAuxData AuxData { get { return Song.AuxData; } set { Song.AuxData = value; } }
	public SongSongMeta SongMeta { get { return Song.SongMeta; } set { Song.SongMeta = value; } }
	public bool IsFromSyllabus { get { return Song.IsFromSyllabus; } set { Song.IsFromSyllabus = value; } }
	public WeeklyChallenge WeeklyChallenge { get { return Song.WeeklyChallenge; } set { Song.WeeklyChallenge = value; } }
	public bool CurrentUserIsOwner { get { return Song.CurrentUserIsOwner; } }
	public bool IsUserSong { get { return Song.IsUserSong; } }
	public bool IsFavoriteSong { get { return Song.IsFavoriteSong; } }
	/// <summary>The song's own change notice (SongData holds no state of its own that changes).</summary>
	public event Action PropertyChanged { add { Song.PropertyChanged += value; } remove { Song.PropertyChanged -= value; } }
	/// <summary>Where a song is asked for, the song this data was built from.</summary>
	public static implicit operator Song(SongData data) { return data == null ? null : data.Song; }

	string IRateable.RateableId { get { return Song.SongId; } }
	RatingMeta IRateable.MetaData { get { return Song.SongMeta; } }

	public bool HasCapo() { return Song.IsCapoInUse(); }
	/// <summary>Played in another tuning than the standard one.</summary>
	public bool HasAlt() { return Song.IsSongInWeirdTuning(); }
	public bool IsAlternative() { return Song.IsSongInWeirdTuning(); }

	public ChordChartMenuPage.MusicData ChordChartData {
		get {
			if (chordChartDataLoaded)
				return chordChartData;
			
			chordChartData = ChordChartMenuPage.GetMusicData (this);
			chordChartDataLoaded = true;

			return chordChartData;
		}
	}
		
	/// <summary>
	/// One page of a song search: the songs, the skip to send for the next page, the number of all
	/// matching songs and the collections the phrase matches.
	/// </summary>
	public class SongCountsList
	{
		public List<Song> Songs { get; set; }
		[JsonProperty("next_skip")] public int NextSkip { get; set; }
		[JsonProperty("total_count")] public int TotalCount { get; set; }
		public CollectionsApi.CollectionSearchResults Collections { get; set; }
	}

	/// <summary>Searches all songs; the callback gets null when the request fails.</summary>
	public static void GetSongsCount(string phrase, int skip, int count, int minLevel, int maxLevel, Action<SongCountsList> callback, int? averageRating = null, bool onlyAudio = false, bool onlyVideo = false, bool userCreated = false)
	{
		SearchSongs("/songs/filter/search", phrase, skip, count, minLevel, maxLevel, callback, averageRating, onlyAudio, onlyVideo, userCreated, 4);
	}

	/// <summary>Searches the songs of the weekly challenges.</summary>
	public static void GetChallengeSongsCount(string phrase, int skip, int count, int minLevel, int maxLevel, Action<SongCountsList> callback, int? averageRating = null, bool onlyAudio = false, bool onlyVideo = false, bool userCreated = false)
	{
		SearchSongs("/songs/weekly_challenges/filter/search", phrase, skip, count, minLevel, maxLevel, callback, averageRating, onlyAudio, onlyVideo, userCreated);
	}

	/// <summary>Searches the songs of the syllabus.</summary>
	public static void GetSyllabusSongsCount(string phrase, int skip, int count, int minLevel, int maxLevel, Action<SongCountsList> callback, int? averageRating = null, bool onlyAudio = false, bool onlyVideo = false, bool userCreated = false)
	{
		SearchSongs("/songs/syllabus/filter/search", phrase, skip, count, minLevel, maxLevel, callback, averageRating, onlyAudio, onlyVideo, userCreated);
	}

	/// <summary>
	/// The filters the searches share: level bounds of 0 and 15 mean no limit and are not sent; the
	/// phrase is sent trimmed; the current instrument always. Only the general search asks for the
	/// collections the phrase matches (the search preview's first ones, and whether there are more).
	/// </summary>
	private static void SearchSongs(string resource, string phrase, int skip, int count, int minLevel, int maxLevel, Action<SongCountsList> callback, int? averageRating, bool onlyAudio, bool onlyVideo, bool userCreated, int collectionCount = 0)
	{
		var request = new ApiRequest(resource, BestHTTP.HTTPMethods.Get);
		if (collectionCount > 0)
		{
			request.AddParameter("collection_count", collectionCount);
		}
		request.AddParameter("skip", skip);
		request.AddParameter("count", count);
		request.AddParameter("instrument", ProfileManager.CurrentInstrument.ApiString());
		if (!string.IsNullOrEmpty(phrase))
		{
			request.AddParameter("phrase", phrase.Trim());
		}
		if (minLevel > 0)
		{
			request.AddParameter("min_level", minLevel);
		}
		if (maxLevel < 15)
		{
			request.AddParameter("max_level", maxLevel);
		}
		if (averageRating.HasValue)
		{
			request.AddParameter("average_rating", (float)averageRating.Value);
		}
		if (onlyAudio)
		{
			request.AddParameter("only_audio", true);
		}
		if (onlyVideo)
		{
			request.AddParameter("only_video", true);
		}
		if (userCreated)
		{
			request.AddParameter("user_created", true);
		}
		request.Execute<SongCountsList>(response => callback(response.IsSuccess ? response.Data : null));
	}

	/// <summary>
	/// Same conversion as SongDataCache.FromGuitarPro but without the client-side fingering pass.
	/// </summary>
	public static SongData FromGpFile(Song song, PhoneGuitarTab.Tablature.GuitarPro.GpFile gpFile) {
		// Convert into Music Score
		var score = GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpFile);

		return new SongData(song, score, global::GpLyrics.Make(gpFile));
	}

	public ExerciseData CreateExerciseData(int[] selectedParts = null, int? staffOverride = null, bool isPreview = false, int? trackIdOverride = null)
	{
		// trackIdOverride, when given, replaces the song's exercise track.
		int ExerciseTrackI = trackIdOverride.HasValue ? trackIdOverride.Value : ExerciseTrackId;
		var args = new ExerciseLoader.Args(Score, AlignmentMetaDataInfo, ExerciseTrackI, Song.Instrument, StrummingDisplayMode).OverrideStaff(staffOverride).ForSkillTest(Song.IsSkillTest).SelectParts(selectedParts).ForNativeFingering(Song.Instrument, Song.Level, Song.SongMeta.IsMelodyTranscribed, Song.IsUserSong).WithGpLyrics(GpLyrics);
		return ExerciseLoader.ScoreToExerciseEvents(args, isPreview);
	}
}
