/*
 * Turns song, collection and editor actions into Analytics.LogEvent calls, each with a string
 * dictionary of identifying fields. The long form passes "Song" and an empty string as its second
 * and third arguments, and two flags at the end. Some actions also record a screen entry through
 * AnalyticsLogger. Collection Opened, Song Details and Song Play Started are each sent twice, in
 * different shapes or flag settings. Song types are logged as their numeric enum value, and play
 * events add a "Daily Lesson" source while a lesson stage runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SongAnalytics {
	public static void SongCollectionOpened (CollectionDetails song) {
		// The same collection fields are sent once through the long form and once through the
		// two-argument form.
		Analytics.LogEvent ("Collection Opened", "Song", string.Empty, new Dictionary<string, string>() {{ "Collection ID", song.Id }, { "Collection Title", song.Title }}, false, true);
		Analytics.LogEvent ("Collection Opened", new Dictionary<string, string> () {{ "Collection ID", song.Id }, { "Collection Title", song.Title }});
	}

	public static void CollectionSaved (CollectionDetails song) {
		// Collection Saved new and Collection Updated send the same two fields and differ only in
		// the event name.
		Analytics.LogEvent ("Collection Saved new", "Song", string.Empty, new Dictionary<string, string>() {{ "Collection ID", song.Id }, { "Collection Title", song.Title }}, true, true);
	}

	public static void CollectionUpdated (CollectionDetails song) {
		Analytics.LogEvent ("Collection Updated", "Song", string.Empty, new Dictionary<string, string>() {{ "Collection ID", song.Id }, { "Collection Title", song.Title }}, true, true);
	}

	public static void SongsPageAccessed (SongPageType page) {
		// The page is logged by its enum name, so Home is sent as "Home".
		Analytics.LogEvent ("Songs Page Accessed", "Song", string.Empty, new Dictionary<string, string>() {{ "Songs Page Accessed Title", page.ToString () }}, true, true);
	}

	public static void SongsSearched (string query) {
		Analytics.LogEvent ("Songs Searched", "Song", string.Empty, new Dictionary<string, string>() {{ "Songs Searched String", query }}, true, true);
	}

	public static void SongsSearchResults (string query, int results) {
		// The result count is sent as a decimal string, so 12 becomes "12".
		Analytics.LogEvent ("Song Search Results", "Song", string.Empty, new Dictionary<string, string>() {{ "Song Results String", query }, { "Song Results Results", results.ToString () }}, true, true);
	}

	public static void SongDetailsOpened (Song song, string source) {
		// The full details event is sent with flags false, true, followed by a short event that
		// carries only the id and the source.
		Analytics.LogEvent ("Song Details Opened", "Song", string.Empty, new Dictionary<string, string>() {{ "Song Details ID", song.SongId }, { "Song Details Title", song.Title }, { "Song Details Artist", song.Artist }, { "Song Details Owner ID", song.OwnerUserId }, { "Song Details Source", source }, { "Song Details Collection ID", song.CollectionId }}, false, true);
		Analytics.LogEvent ("Song Details", new Dictionary<string, string> () {{ "Song Details ID", song.SongId }, { "Source", source }});
	}

	/// <summary>
	/// Sends two events of the same name; their part fields differ and their final flags are
	/// swapped.
	/// </summary>
	public static void SongPlayStarted (Song song, int? part, bool practiceMode) {
		SongPlayStarted_MetricsManager (song, part, practiceMode);
		SongPlayStarted_AnalyticsManager (song, part, practiceMode);
	}

	private static void SongPlayStarted_MetricsManager (Song song, int? part, bool practiceMode) {
		// A null part logs All Parts as "True" with no Part key; part 2 logs "False" and adds Part
		// "2".
		var data = new Dictionary<string, string> () {{ "Song Play Start ID", song.SongId }, { "Song Play Start Title", song.Title }, { "Song Play Start Artist", song.Artist }, { "Song Play Start Owner ID", song.OwnerUserId }, { "Song Play Start All Parts", (!part.HasValue).ToString () }, { "Song Play Start Practice Mode", practiceMode.ToString () }, { "Song Play Start Collection ID", song.CollectionId }, { "Song Play Start Type", ((int)song.Type).ToString () }};
		if (part.HasValue)
			data.Add ("Song Play Start Part", part.ToString ());
		// Source is added only when a daily lesson is active and its stage is running.
		if (DailyLesson.IsLessonActive && DailyLesson.IsStageRunning)
			data.Add ("Source", "Daily Lesson");
		Analytics.LogEvent ("Song Play Started", "Song", string.Empty, data, true, false);
	}

	private static void SongPlayStarted_AnalyticsManager (Song song, int? part, bool practiceMode) {
		// Here the part is a single field: "All" for null, otherwise the number, such as "2".
		var data = new Dictionary<string, string> () {{ "Song Play Start ID", song.SongId }, { "Song Play Start Title", song.Title }, { "Song Play Start Artist", song.Artist }, { "Song Play Start Owner ID", song.OwnerUserId }, { "Song Play Start Part", !part.HasValue ? "All" : part.ToString () }, { "Song Play Start Practice Mode", practiceMode.ToString () }, { "Song Play Start Collection ID", song.CollectionId }, { "Song Play Start Type", ((int)song.Type).ToString () }};
		if (DailyLesson.IsLessonActive && DailyLesson.IsStageRunning)
			data.Add ("Source", "Daily Lesson");
		Analytics.LogEvent ("Song Play Started", "Song", string.Empty, data, false, true);
	}

	public static void SongPlayFinished (Song song) {
		// Stars and success come from the records that ScoringHandler holds for the current song.
		List<SongPlayInformation> challengeRecords = ScoringHandler.Instance.CurrentSongRecords;
		// Stars are summed over all records, and success requires every record to have finished.
		// An empty list therefore logs 0 stars and success "True".
		int starCount = challengeRecords.Sum ((record) => record.StarCount);
		bool successful = challengeRecords.TrueForAll ((record) => record.PartFinishedSuccessfully);
		var data = new Dictionary <string, string> () {{ "Song Play Finished ID", song.SongId }, { "Song Play Finished Title", song.Title }, { "Song Play Finished Artist", song.Artist }, { "Song Play Finished Owner ID", song.OwnerUserId }, { "Song Play Finished Stars", starCount.ToString () }, { "Song Play Finished Collection ID", song.CollectionId }, { "Song Play Finished Type", ((int)song.Type).ToString () }, { "Song Play Finished Success", successful.ToString () }};
		if (DailyLesson.IsLessonActive && DailyLesson.IsStageRunning)
			data.Add ("Source", "Daily Lesson");
		Analytics.LogEvent ("Song Play Finished", "Song", string.Empty, data, true, true);
	}

	public static void SongPracticeModeAccessed (Song song) {
		var data = new Dictionary<string, string> () {{ "Song Practice ID", song.SongId }, { "Song Practice Title", song.Title }, { "Song Practice Artist", song.Artist }, { "Song Practice Owner ID", song.OwnerUserId }, { "Song Practice Collection ID", song.CollectionId }, { "Song Practice Type", ((int)song.Type).ToString () }};
		Analytics.LogEvent ("Song Practice Mode Accessed", "Song", string.Empty, data, true, true);
	}

	public static void SongImportClick () {
		// Sends no data dictionary, then records the import screen as entered.
		Analytics.LogEvent ("Song Import Click", "Song", string.Empty, null, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Import", null, true, false);
	}

	public static void SongImportTrackSelectClick () {
		Analytics.LogEvent ("Song Import Track Select Click", "Song", string.Empty, null, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Import Track Select", null, true, false);
	}

	public static void SongEditClick (Song song) {
		var data = new Dictionary<string, string> () {{ "Song Edit ID", song.SongId }, { "Song Edit Title", song.Title }, { "Song Edit Artist", song.Artist }, { "Song Edit Owner ID", song.OwnerUserId }, { "Song Edit Type", ((int)song.Type).ToString () }};
		Analytics.LogEvent ("Song Edit Click", "Song", string.Empty, data, false, true);
		// The screen record carries only the song id, under the key song_id.
		AnalyticsLogger.ScreenEnteredEvent ("Song Edit", new Dictionary<string, string> {{ "song_id", song.SongId }}, true, false);
	}

	public static void SongCreateCopyClick (Song song) {
		var data = new Dictionary<string, string> () {{ "Song Copy ID", song.SongId }, { "Song Copy Title", song.Title }, { "Song Copy Artist", song.Artist }, { "Song Copy Owner ID", song.OwnerUserId }, { "Song Copy Type", ((int)song.Type).ToString () }};
		Analytics.LogEvent ("Song Create Copy Click", "Song", string.Empty, data, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Create Copy", new Dictionary<string, string> {{ "song_id", song.SongId }}, true, false);
	}

	public static void SongCreateClick () {
		Analytics.LogEvent ("Song Create Click", "Song", string.Empty, null, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Create", null, true, false);
	}

	/// <summary>
	/// The caller supplies the event data, and it is passed on unchanged.
	/// </summary>
	public static void SongEditorSaveClick (Dictionary<string, string> eventData) {
		Analytics.LogEvent ("Song Editor Save Click", "Song", string.Empty, eventData, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Editor", null, true, false);
	}

	public static void SongSaveClick (Dictionary<string, string> eventData) {
		Analytics.LogEvent ("Song Save Click", "Song", string.Empty, eventData, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Save", null, true, false);
	}

	public static void SongSaveUpdateClick (Dictionary<string, string> eventData) {
		Analytics.LogEvent ("Song Save Update Click", "Song", string.Empty, eventData, false, true);
		AnalyticsLogger.ScreenEnteredEvent ("Song Save Update", null, true, false);
	}

	public static void SongNewBackingTrack (string domain) {
		Analytics.LogEvent ("Song New Backing Track", "Song", string.Empty, new Dictionary<string, string>() {{ "Song New Backing Track Domain", domain }}, true, true);
	}

	public static void SongAlignment () {
		Analytics.LogEvent ("Song Alignment", "Song", string.Empty, null, true, true);
	}

	public static void SongsGuideEntered () {
		// Unlike the events that send null, this one passes an empty dictionary, with flags true,
		// false.
		Analytics.LogEvent ("songs_guide_entered", "Song", string.Empty, new Dictionary<string, string> (), true, false);
	}
}
