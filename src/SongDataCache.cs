/*
 * Loads song scores from the server and keeps the parsed results in an async cache keyed by song
 * id, or by the parent song id when there is no song id. The loader downloads the song's file and
 * parses it off the main thread as compressed MusicXML or Guitar Pro. It then syncs the part count
 * with the server and delivers the result on the main thread. The From methods turn raw bytes into
 * song data and can also be called directly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UniRx;
using Privaren;
using UnityEngine;
using Newtonsoft.Json;
using Privaren.Networking;
using PhoneGuitarTab.Tablature.GuitarPro;

public static class SongDataCache {
	/// <summary>
	/// Standalone macOS and the editor parse on one dedicated thread; other platforms use the
	/// thread pool, where parses may run at the same time.
	/// </summary>
	private static readonly IScheduler ParseScheduler = PlatformDefines.StandaloneOSX || PlatformDefines.Editor? (IScheduler)new Privaren.Utilities.SingleThreadedScheduler() : Scheduler.ThreadPool;
		
	private static AsyncCache<Song, string, SongData> Cache = new AsyncCache<Song, string, SongData>(GetCacheKey, LoadFromServer, true);

	/// <summary>
	/// The first Get is subscribed at once with its errors swallowed, so a failed load ends that
	/// subscription without an unhandled error. The caller gets a second Get for the same song, and
	/// that one does report errors.
	/// </summary>
	public static IObservable<SongData> Load(Song song, IProgress<float> progress = null)
	{
		// subscribe to dispose when errors happen 
		Cache.Get(song, progress).CatchIgnore().Subscribe();
		return Cache.Get(song, progress);
	}

	public static SongData GetIfLoaded(Song song) {

		// check for null
		if (song.SongId == null) {
			return null;
		}

		SongData songData;
		Cache.GetValueIfLoaded (song, out songData);
		return songData;
	}
		
	public static void ClearExcept(Song song) {
		Cache.ClearExcept(song);
	}

	public static bool Remove(Song song) {
		// Returns false without touching the cache when the song is null or has neither id.
		if (song == null || GetCacheKey(song) == null) {
			return false;
		}
		return Cache.Remove(song);
	}
		
	public static void Clear() {
		Cache.Clear();
	}

	public static SongData FromGuitarPro(Song song, byte[] bytes) {

		GpFile gpFile = GuitarProFileTool.ImportGuitarProData(bytes);

		// Tabs are not generated in server
		if (!song.IsUserSong) {
			for (int trackIndex = 0; trackIndex < gpFile.TrackCount; trackIndex++) {
				List<Beat> beats = GuitarProFileTool.GetAllBeatsFromTrack (gpFile, trackIndex);
				TabFingers.ProcessFingers (beats);
			}
		}

		// Create time sections
		MusicScore.Score score = MusicScore.GuitarProToMusicScoreConverter.ConvertGuitarProToMusicScore(gpFile);
		return new SongData (song, score, global::GpLyrics.Make(gpFile));
	}

	public static SongData FromCompressedMusicXml(Song song, byte[] bytes) {
		// Create time sections
		MusicScore.Score score = MusicScore.PrivarenMusicXmlParser.LoadCompressedMusicXml(bytes);
		return new SongData (song, score);
	}

	public static SongData FromMusicXml(Song song, byte[] bytes) {
		// Create time sections
		MusicScore.Score score = MusicScore.PrivarenMusicXmlParser.LoadMusicXml(bytes);
		return new SongData (song, score);
	}

	private static IObservable<SongData> LoadFromServer(Song song, IProgress<float> progress) {
		// Only MXL goes to the compressed MusicXML parser; every other format type is read as
		// Guitar Pro.
		var parse = song.EFType == Song.EditableFormatType.MXL ? (Func <Song, byte[], SongData>)FromCompressedMusicXml : (Func <Song, byte[], SongData>)FromGuitarPro;

		// Parsing and the part-count sync run on ParseScheduler. Only the finished SongData, or an
		// error, reaches subscribers on the main thread, and errors are logged there before they
		// pass on.
		return HTTP
			.RequestBytes(new BasicRequest(BuildSongUrl(song)), progress)
			.ObserveOn(ParseScheduler)
			.Select(response => parse(song, response.Data))
			.Do(UpdatePartCount)
			.ObserveOnMainThread()
			.DoOnError(LogLoadError);
	}

	private static Uri BuildSongUrl(Song song)
	{
		// For an MXL song keyed abc, this yields ApiAddress plus /songs/mxl/abc, followed by the
		// syllabus version parameters.
		UrlBuilder url = UrlBuilder.FromFormatWithBaseUrl(ApiAddresses.ApiAddress, "/songs/{0}/{1}", song.EFType.ToString().ToLower(), GetCacheKey(song));

		SyllabusManager.AddSyllabusVersionParameters(url);

		return (Uri)url;
	}

	private static string GetCacheKey(Song song) {
		// SongId wins over ParentSongId; a null song, or one with neither id, gives null.
		return song == null? null : song.SongId ?? song.ParentSongId;
	}

	private static void UpdatePartCount(SongData songData) {

		// Example: AuxData.PartCount 3 with 5 time sections posts part_count 5 and sets the local
		// count to 5. Songs without a SongId are skipped.
		if (songData.Song.SongId != null && songData.Song.AuxData.PartCount != songData.IncompleteTimeSections.Count) {
			var request = new ApiRequest("/songs/{songId}/auxdata", BestHTTP.HTTPMethods.Post, null, false);
			request.AddUrlSegment("songId", songData.Song.SongId);
			request.AddParameter("part_count", songData.IncompleteTimeSections.Count);
			// Sent without a callback; the local count below changes at once, not after the server
			// answers.
			request.Execute(null);

			songData.Song.AuxData.PartCount = songData.IncompleteTimeSections.Count;
		}
	}

	private static void LogLoadError(Exception exception) {		
		Debug.LogError("Failed to load Exercise Data: " + exception);
	}
}
