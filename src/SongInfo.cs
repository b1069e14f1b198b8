/*
 * Holds one song's catalog record, mapped to and from JSON through Newtonsoft attributes, along
 * with derived flags and timing that aligns score measures with audio. Both constructors create
 * the nested aux, meta and audio-link objects. The song-id constructor and the OnDeserialized hook
 * then call EnsureAudioLink so that a song with audio gets a link URL. Ownership is checked and
 * assigned against the current profile of the ProfileManager singleton. ParseAlignmentData fills
 * AlignmentMetaDataInfo from a raw dictionary in one of two layouts, and HasAlignmentData tests
 * the result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
public class SongInfo : ISongInfo, IRateable {
    public class AuxiliaryData {
        public AuxiliaryData() { }
        [JsonProperty("part_count")]
        public int PartCount { get; set; }
    }

    public enum ExerciseFileType {
        GP,
		MXL
    }

    /// <summary>
    /// Starts at 1, so Free is 2 and Premium is 3. A serialized value of 0 matches no named member.
    /// </summary>
    public enum AvailabilityType {
        Default = 1,
        Free,
        Premium
    }

    public enum SongType {
        PrivarenSong,
        PrivarenSkilltestSong,
        PrivarenUserSong,
        PrivarenWeeklyChallengeSong,
        PrivarenOnboardingSong
    }

	public SongInfo() {
		AuxData = new SongInfo.AuxiliaryData();
		SongMeta = new SongSongMeta();
		SongAudioLink = new SongAudioLink();
	}

	/// <summary>
	/// Type is set before EnsureAudioLink because user songs are excluded from automatic links.
	/// </summary>
	public SongInfo(string songId, bool containsAudio) : this() {
		SongId = songId;
		ContainsAudio = containsAudio;
		Type = SongInfo.SongType.PrivarenSong;
		EnsureAudioLink();
	}

	string IRateable.RateableId => SongId;

	RatingMeta IRateable.MetaData => SongMeta;

	[JsonProperty("_id")]
	public string SongId {
		get;
		set;
	}

	[JsonProperty("parent_song")]
	public string ParentSongId {
		get;
		set;
	}

	public string Artist {
		get;
		set;
	}

	public string Category {
		get;
		set;
	}

	public int Level {
		get;
		set;
	}

	[JsonProperty("owner")]
	public string OwnerUserId {
		get;
		set;
	}

	[JsonProperty("owner_username")]
	public string OwnerUserName {
		get;
		set;
	}

	public SongInfo.SongType Type {
		get;
		set;
	}

	public Instrument Instrument {
		get;
		set;
	}

	[JsonProperty("audio")]
	public bool ContainsAudio {
		get;
		set;
	}

	[JsonProperty("audio_link")]
	public SongAudioLink SongAudioLink {
		get;
		set;
	}

	[JsonProperty("gp_track")]
	public int ExerciseTrackId {
		get;
		set;
	}

	[JsonProperty("ef_type")]
	public SongInfo.ExerciseFileType EFType {
		get;
		set;
	}

	[JsonProperty("strumming")]
	public StrummingDisplayMode StrummingDisplayMode {
		get;
		set;
	}

	[JsonProperty("public")]
	public bool PublicSong {
		get;
		set;
	}

	[JsonProperty("availability")]
	public SongInfo.AvailabilityType Availability {
		get;
		set;
	}

	[JsonProperty("copy_allowed")]
	public bool CopyAllowed {
		get;
		set;
	}

	[JsonProperty("auxdata")]
	public SongInfo.AuxiliaryData AuxData {
		get;
		set;
	}

	[JsonProperty("meta")]
	public SongSongMeta SongMeta {
		get;
		set;
	}

	[JsonProperty("alignment")]
	[JsonConverter(typeof(AlignmentConverter))]
	public AlignmentMetaData AlignmentMetaDataInfo {
		get;
		set;
	}

	/// <summary>
	/// With no id and ContainsAudio false, EnsureAudioLink keeps the default link. Ownership is
	/// then copied from the current profile, if there is one.
	/// </summary>
	public static SongInfo CreateEditorSong() {
		SongInfo song = new SongInfo(null, false) {
			ExerciseTrackId = 0,
			EditorSong = true,
			PublicSong = true
		};
		song.SetOwnerToCurrentUser();
		return song;
	}

	public bool CurrentUserIsOwner {
		get {
			// A missing profile, profile id or owner id each give false, so a song without an
			// owner never counts as owned by a profile without an id.
			if (SingletonBehaviour<ProfileManager>.Instance == null || SingletonBehaviour<ProfileManager>.Instance.Current == null || string.IsNullOrEmpty(SingletonBehaviour<ProfileManager>.Instance.Current.Id) || string.IsNullOrEmpty(OwnerUserId))
				{
					return false;
				}
				return OwnerUserId == SingletonBehaviour<ProfileManager>.Instance.Current.Id;
		}
	}

	public bool IsSkillTest => Type == SongInfo.SongType.PrivarenSkilltestSong;

	public bool IsFromSyllabus {
		get;
		set;
	}

	public bool EditorSong {
		get;
		set;
	}

	public bool IsUserSong => Type == SongInfo.SongType.PrivarenUserSong;

	public bool IsFavoriteSong => SingletonBehaviour<SongDataManager>.Instance.IsSongFavorited(this);

	public WeeklyChallenge WeeklyChallenge {
		get;
		set;
	}

	/// <summary>
	/// Both the start-time and measure-index arrays must be non-empty. The confidences are not
	/// checked.
	/// </summary>
	public bool HasAlignmentData => AlignmentMetaDataInfo != null && AlignmentMetaDataInfo.measureStartTimesInAudioSec.Length > 0 && AlignmentMetaDataInfo.measureIndexes.Length > 0;

	/// <summary>
	/// Newtonsoft calls this after filling the properties, so EnsureAudioLink sees the deserialized
	/// Type, ContainsAudio and link. Category is then normalized through
	/// StringFormatter.GetCategoryName.
	/// </summary>
	[OnDeserializedAttribute]
	public void OnDeserialized(StreamingContext context) {
		EnsureAudioLink();
		Category = StringFormatter.GetCategoryName(Category);
	}

	private void EnsureAudioLink() {
		// A new full-song link is made only for non-user songs that have audio and either no link
		// or an empty AudioURL. An existing URL is kept.
		if (Type != SongInfo.SongType.PrivarenUserSong && ContainsAudio && (SongAudioLink == null || string.IsNullOrEmpty(SongAudioLink.AudioURL))) {
			SongAudioLink = SongAudioLink.CreateFullSongLink(SongId);
		}
	}

	public bool HasAlternativeTuning() {
		return SongMeta != null && SongMeta.Tuning != null && GuitarProFileTool.IsNotesInAlternativeTuning(SongMeta.Tuning, this.Instrument);
	}

	public bool HasCapo() {
		return SongMeta != null && SongMeta.Capo > 0;
	}

	public void SetOwnerToCurrentUser() {
		// Without a current profile, the owner id is left unchanged.
		if (SingletonBehaviour<ProfileManager>.Instance != null && SingletonBehaviour<ProfileManager>.Instance.Current != null) {
			OwnerUserId = SingletonBehaviour<ProfileManager>.Instance.Current.Id;
		}
	}

	/// <summary>
	/// Null input, or a version other than "0.1" or "0.2", leaves AlignmentMetaDataInfo unchanged.
	/// </summary>
	public void ParseAlignmentData(Dictionary<string, object> alignmentData) {
		if (alignmentData == null) {
			return;
		}
		string version = ConversionHelper.Get<string>(alignmentData, "alignerVersion", true, null);
		if (version == "0.1") {
			Dictionary<string, object> data = ConversionHelper.Get<Dictionary<string, object>>(alignmentData, "data", true, null);
			// Version 0.1 gives aligned segments over a rolled-out measure sequence. This list
			// maps each rolled-out position back to a score measure index.
			List<object> rolledOutMeasureIndexes = ConversionHelper.Get<List<object>>(data, "gpMeasureIndexesForRolledOutMeasures", false, null);
			List<int> measureIndexes = new List<int>();
			List<float> startTimes = new List<float>();
			List<float> confidences = new List<float>();
			List<object> segments = ConversionHelper.Get<List<object>>(data, "alignedSegments", false, null);
			foreach (object item in segments) {
				Dictionary<string, object> segment = ConversionHelper.Get<Dictionary<string, object>>(item, false, null);
				float confidence = ConversionHelper.Get<float>(segment, "confidence", true, 0f);
				int lengthMeasures = ConversionHelper.Get<int>(segment, "lengthMeasures", true, 0);
				int beginIndex = ConversionHelper.Get<int>(segment, "gpBegRolledOutMeasureIndex", false, 0);
				List<object> segmentTimes = ConversionHelper.Get<List<object>>(segment, "gpRolledOutMeasureTimesInAudioSec", false, null);
				// Each segment covers lengthMeasures rolled-out measures starting at beginIndex,
				// and all of them share the segment's confidence. For example, with beginIndex 4,
				// i = 2 reads rolled-out position 6.
				for (int i = 0; i < lengthMeasures; i++) {
					float time = ConversionHelper.Get<float>(segmentTimes[i], false, 0f);
					int index = i + beginIndex;
					int measureIndex = ConversionHelper.Get<int>(rolledOutMeasureIndexes[index], false, 0);
					// Keeps the three lists sorted by start time and parallel to each other. When
					// the time is absent, BinarySearch returns the complement of the insertion
					// point. With times [1.0, 3.0], a time of 2.0 returns -2, which flips to 1 and
					// gives [1.0, 2.0, 3.0]. An equal time returns the matching index, and the new
					// entry goes before it.
					int position = startTimes.BinarySearch(time);
					if (position < 0) {
						position = ~position;
					}
					measureIndexes.Insert(position, measureIndex);
					startTimes.Insert(position, time);
					confidences.Insert(position, confidence);
				}
			}
			AlignmentMetaData alignmentMetaData = new AlignmentMetaData(measureIndexes.ToArray(), startTimes.ToArray(), confidences.ToArray());
			AlignmentMetaDataInfo = alignmentMetaData;
		} else if (version == "0.2") {
			Dictionary<string, object> data = ConversionHelper.Get<Dictionary<string, object>>(alignmentData, "data", false, null);
			List<object> startTimeList = ConversionHelper.Get<List<object>>(data, "measureStartTimesInAudioSec", false, null);
			List<object> confidenceList = ConversionHelper.Get<List<object>>(data, "alignmentConfidences", false, null);
			List<object> measureIndexList = ConversionHelper.Get<List<object>>(data, "measureIndexes", false, null);
			// Version 0.2 already stores parallel lists. Their length is taken from the start
			// times, so the other two lists must hold at least that many entries.
			int count = startTimeList.Count;
			int[] measureIndexes = new int[count];
			float[] confidences = new float[count];
			float[] startTimes = new float[count];
			for (int j = 0; j < count; j++) {
				measureIndexes[j] = ConversionHelper.Get<int>(measureIndexList[j], false, 0);
				startTimes[j] = ConversionHelper.Get<float>(startTimeList[j], false, 0f);
				confidences[j] = ConversionHelper.Get<float>(confidenceList[j], false, 0f);
			}
			AlignmentMetaData alignmentMetaData2 = new AlignmentMetaData(measureIndexes, startTimes, confidences);
			AlignmentMetaDataInfo = alignmentMetaData2;
		}
	}
}
