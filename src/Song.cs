using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


public class Song : ITutorialSong, ISongInfo, IRateable, IContentData, IPropertyChangedNotifier
{
    public class SongAuxData
    {
        [JsonProperty("part_count")]
        public int PartCount { get; set; }
    }

    public enum EditableFormatType
    {
        GP,
        MXL
    }

    /// <summary>
    /// With a null id and no audio, the constructor builds no audio links.
    /// </summary>
    public static Song CreateEmptyUserSong()
    {
        Song song = new Song(null, false);

        song.ExerciseTrackId = 0;
        song.EditorSong = true;
        song.PublicSong = true;
        song.SetOwnerToCurrentUser();

        return song;
    }

    public enum SongType
    {
        PrivarenSong,
        PrivarenSkilltestSong,
        PrivarenUserSong,
        PrivarenWeeklyChallengeSong,
        PrivarenOnboardingSong,
    }

    public enum AvailabilityType
    {
        Default = 1,
        Free = 2,
        Premium = 3
    }

    /// <summary>
    /// Nested objects start non-null, so they stay set when JSON omits them.
    /// </summary>
    public Song() { this.AuxData = new SongAuxData(); this.SongMeta = new SongSongMeta(); this.SongAudioLink = new SongAudioLink(); this.SongPreviewAudioLink = new SongAudioLink(); }

    public Song(string songId, bool containsAudio) : this()
    {
        this.SongId = songId;
        this.ContainsAudio = containsAudio;
        // Type and ContainsAudio must be set before SetCachedUrls, which reads both.
        this.Type = SongType.PrivarenSong;

        SetCachedUrls();
    }

    /* Song data fields */

    /// <summary>
    /// Song Id
    /// </summary>
    [JsonProperty("_id")] public string SongId { get; set;}

    /// <summary>
    /// Original song id
    /// </summary>
    [JsonProperty("parent_song")] public string ParentSongId { get; set; }

    /// <summary>
    /// The collection the song was listed in, when it came from a collection's items.
    /// </summary>
    [JsonIgnore] public string CollectionId { get; set; }

    /// <summary>
    /// Title of the song
    /// </summary>
    [JsonProperty("title")] public string Title { get; set; }

    /// <summary>
    /// Artist of the song
    /// </summary>
    [JsonProperty("artist")] public string Artist { get; set; }

    /// <summary>
    /// the category of the song
    /// </summary>
    [JsonProperty("category")] public string Category { get; set; }

    /// <summary>
    /// the difficuly level of the song
    /// </summary>
    [JsonProperty("level"), JsonConverter(typeof(FloatToRoundedIntJsonConverter))] public int Level { get; set; }

    /// <summary>
    /// the owner of the song
    /// </summary>
    [JsonProperty("owner")] public string OwnerUserId { get; set; }

    /// <summary>
    /// the user name of the owner of the song
    /// </summary>
    [JsonProperty("owner_username")] public string OwnerUserName { get; set; }

    /// <summary>
    /// Data for the owner of the song
    /// </summary>
    [JsonProperty("owner_data")] public PublicUserInfo OwnerData { get; set; }

    /// <summary>
    /// the type of the song
    /// </summary>
    [JsonProperty("type")] public SongType Type { get; set; }

    /// <summary>
    /// The instrument assiciated with the song
    /// </summary>
    [JsonProperty("instrument")] [JsonConverter(typeof(StringEnumConverter))] public Instrument Instrument { get; set; }

    /// <summary>
    /// the song contains audio
    /// </summary>
    [JsonProperty("audio")] public bool ContainsAudio { get; set; }

    [JsonProperty("audio_link")] public SongAudioLink SongAudioLink { get; set; }

    [JsonProperty("preview_audio_link")] public SongAudioLink SongPreviewAudioLink { get; set; }

    /// <summary>
    /// Selected Track Id
    /// </summary>
    [JsonProperty("gp_track")] public int ExerciseTrackId { get; set; }

    /// <summary>
    /// Type of editable format
    /// </summary>
    [JsonProperty("ef_type"), JsonConverter(typeof(StringEnumConverter))] public EditableFormatType EFType { get; set; }

    /// <summary>
    /// Strumming display mode
    /// </summary>
    [JsonProperty("strumming")] public StrummingDisplayMode StrummingDisplayMode { get; set; }

    /// <summary>
    /// is the song public or private
    /// </summary>
    [JsonProperty("public")] public bool PublicSong { get; set; }

    /// <summary>
    /// whether the song is designated to be free or premium
    /// </summary>
    [JsonProperty("availability")] public AvailabilityType Availability { get; set; }

    /// <summary>
    /// is copying song allowed 
    /// </summary>
    [JsonProperty("copy_allowed")] public bool CopyAllowed { get; set; }

    /// <summary>
    /// is community editable
    /// </summary>
    [JsonProperty("is_community_editable")] public bool IsCommunityEditable { get; set; }

    /// <summary>
    /// temporary data that the server uses
    /// </summary>
    [JsonProperty("auxdata")] public SongAuxData AuxData { get; set; }

    /// <summary>
    /// meta info for the song
    /// </summary>
    [JsonProperty("meta")] public SongSongMeta SongMeta { get; set; }

    /// <summary>
    /// Additional tags for the song
    /// </summary>
    public List<string> Tags { get; set; }

    /// <summary>
    /// Url of the Thumbnail
    /// </summary>
    [JsonProperty("thumbnail")] public string ThumbnailUrl { get; set; }

    /// <summary>
    /// Url of the Medium Image
    /// </summary>
    [JsonProperty("image_medium")] public string MediumImageUrl { get; set; }

    public bool CurrentUserIsOwner
    {
        get
        {
            // False without a current profile or when either id is empty, so two empty ids never
            // count as a match.
            if (ProfileManager.Instance == null || ProfileManager.Instance.Current == null || string.IsNullOrEmpty(ProfileManager.Instance.Current.Id) || string.IsNullOrEmpty(OwnerUserId))
            {
                return false;
            }

            return OwnerUserId == ProfileManager.Instance.Current.Id;
        }
    }

    public bool IsSkillTest
    {
        get { return this.Type == SongType.PrivarenSkilltestSong; }
    }

    public bool IsFromSyllabus { get; set; }

    [JsonProperty("has_lyrics")] public bool HasLyricsFile { get; set; }

    /// <summary>
    /// User song edited in maestro editor, which needs to be saved
    /// </summary>
    public bool EditorSong { get; set; }

    public bool IsUserSong
    {
        get
        {
            return this.Type == SongType.PrivarenUserSong;
        }
    }

    [JsonProperty("alignment"), JsonConverter(typeof(AlignmentConverter))]
    public AlignmentMetaData AlignmentMetaDataInfo { get; set; }

    [JsonIgnore]
    public bool IsFavoriteSong
    {
        get { return SongDataManager.Instance.IsSongFavorited(this); }
    }

    /// <summary>Raised when something shown about the song changed (its favourite state).</summary>
    public event Action PropertyChanged;

    public void NotifyPropertyChanged()
    {
        if (PropertyChanged != null)
        {
            PropertyChanged();
        }
    }

    /// <summary>Tells the favourites' listeners, and the song's own, that its favourite state changed.</summary>
    public void RefreshFavoriteState()
    {
        FavoriteSongs.NotifyToggled(this);
        NotifyPropertyChanged();
    }

    /// <summary>
    /// Used to locally store weekly challenge data retrieved from LeaderboardManager when song is part of an active weekly challenge.
    /// </summary>
    public WeeklyChallenge WeeklyChallenge { get; set; }

    public bool HasAlignmentData
    {
        get
        {
            // Needs both the audio times and the measure indexes to be non-empty.
            return this.AlignmentMetaDataInfo != null
                   && this.AlignmentMetaDataInfo.measureStartTimesInAudioSec.Length > 0
                   && this.AlignmentMetaDataInfo.measureIndexes.Length > 0;
        }
    }

    /// <summary>
    /// Runs after Json.NET has filled the properties, so links are built from the deserialized id,
    /// type and audio flag.
    /// </summary>
    [OnDeserialized]
    public void OnDeserialized(StreamingContext context)
    {
        SetCachedUrls();

        //Make sure the song category matches with our category list
        Category = StringFormatter.GetCategoryName(Category);
    }

    private void SetCachedUrls()
    {
        // User songs and songs without audio keep whatever links they already have.
        if (Type == SongType.PrivarenUserSong || !ContainsAudio)
        {
            return;
        }

        // Only missing links are filled, so a URL delivered with the song is kept.
        if (SongAudioLink == null || string.IsNullOrEmpty(SongAudioLink.AudioURL))
            SongAudioLink = SongAudioLink.CreateFullSongLink(SongId);

        if (SongPreviewAudioLink == null || string.IsNullOrEmpty(SongPreviewAudioLink.AudioURL))
            SongPreviewAudioLink = SongAudioLink.CreatePreviewSongLink(SongId);
    }

    /**
     * <summary>Check if song is in weird tuning.</summary>
     */
    public bool IsSongInWeirdTuning()
    {
        return SongMeta != null &&
               SongMeta.Tuning != null &&
               GuitarProFileTool.IsNotesInAlternativeTuning(SongMeta.Tuning, Instrument);
    }

    /**
     * <summary>Check if the song is played with capo.</summary>
     */
    public bool IsCapoInUse()
    {
        return SongMeta != null &&
               SongMeta.Capo > 0;
    }

    public void SetOwnerToCurrentUser()
    {
        if (ProfileManager.Instance != null && ProfileManager.Instance.Current != null)
        {
            OwnerUserId = ProfileManager.Instance.Current.Id;
        }
    }

    /// <summary>
    /// Handles aligner versions "0.1" and "0.2". Any other version leaves AlignmentMetaDataInfo
    /// unchanged.
    /// </summary>
    public void SetAlignmentInfoFromXmlInfo(Dictionary<string, object> xmlInfo)
    {
        if (xmlInfo == null)
        {
            return;
        }

        string alignerVersion = ConversionHelper.Get<string> (xmlInfo, "alignerVersion", true);

        if (alignerVersion == "0.1")
        {
            Dictionary<string, object> data = ConversionHelper.Get<Dictionary<string, object>>(xmlInfo, "data", true);
            List<object> gpMeasureIndexesForAllMeasures = ConversionHelper.Get<List<object>>(data, "gpMeasureIndexesForRolledOutMeasures", false);
            List<int> measureIndexes = new List<int>();
            List<float> measureSongTimesInSec = new List<float>();
            List<float> alignmentConfidences = new List<float>();
            List<object> alignedSegments = ConversionHelper.Get<List<object>>(data, "alignedSegments", false);

            // Each measure is inserted at its sorted position by audio time, so segments can
            // arrive in any order. The three lists stay parallel and ascending by time.
            foreach (object alignedSegmentObj in alignedSegments)
            {
                Dictionary<string, object> alignedSegment = ConversionHelper.Get<Dictionary<string, object>>(alignedSegmentObj);
                float confidence = ConversionHelper.Get<float> (alignedSegment, "confidence", true);
                int lengthMeasures = ConversionHelper.Get<int> (alignedSegment, "lengthMeasures", true);
                int gpBegMeasureIndex = ConversionHelper.Get<int> (alignedSegment, "gpBegRolledOutMeasureIndex", false);
                List<object> gpMeasureTimesInAudioSec = ConversionHelper.Get<List<object>>(alignedSegment, "gpRolledOutMeasureTimesInAudioSec", false);

                for (int measureNumber = 0; measureNumber < lengthMeasures; ++measureNumber)
                {
                    // gpMeasureTimesInAudioSec needs at least lengthMeasures entries.
                    float measureTime = ConversionHelper.Get<float>(gpMeasureTimesInAudioSec[measureNumber]);
                    // The segment start offsets into the rolled-out index table. A segment
                    // starting at 8 with 4 measures reads entries 8 to 11.
                    int measureIndexInDataIndexes = measureNumber + gpBegMeasureIndex;
                    int measureIndex = ConversionHelper.Get<int>(gpMeasureIndexesForAllMeasures[measureIndexInDataIndexes]);

                    // Example: with times 2.0 and 5.0 stored, 3.5 is not found, so BinarySearch
                    // returns ~1 and the complement gives index 1. An equal time returns the index
                    // of a match and is inserted there, so duplicates are kept.
                    int indexAlreadyExisting = measureSongTimesInSec.BinarySearch(measureTime);
                    if (indexAlreadyExisting < 0)
                        indexAlreadyExisting = ~indexAlreadyExisting;
                    
                    measureIndexes.Insert(indexAlreadyExisting, measureIndex);
                    measureSongTimesInSec.Insert(indexAlreadyExisting, measureTime);
                    alignmentConfidences.Insert(indexAlreadyExisting, confidence);
                }
            }

            AlignmentMetaData metaData = new AlignmentMetaData(measureIndexes.ToArray(), measureSongTimesInSec.ToArray(), alignmentConfidences.ToArray());
            this.AlignmentMetaDataInfo = metaData;
        }
        else if (alignerVersion == "0.2")
        {
            Dictionary<string, object> data = ConversionHelper.Get<Dictionary<string, object>>(xmlInfo, "data", false);
            List<object> measureTimesFromServer = ConversionHelper.Get<List<object>>(data, "measureStartTimesInAudioSec", false);
            List<object> alignmentConfidencesFromServer = ConversionHelper.Get<List<object>>(data, "alignmentConfidences", false);
            List<object> measureIndexesFromServer = ConversionHelper.Get<List<object>>(data, "measureIndexes", false);
            List<float> measureTimes = new List<float>();
            List<int> measureIndexes = new List<int>();
            List<float> alignmentConfidences = new List<float>();

            // The time list sets the count, and the index and confidence lists need at least as
            // many entries. Order is kept as sent, with no sorting.
            int numAlignments = measureTimesFromServer.Count;
            for (int i = 0; i < numAlignments; i++)
            {
                int measureIndex = ConversionHelper.Get<int>(measureIndexesFromServer[i]);
                float measureTime = ConversionHelper.Get<float>(measureTimesFromServer[i]);
                float alignmentConfidence = ConversionHelper.Get<float>(alignmentConfidencesFromServer[i]);
                measureIndexes.Add(measureIndex);
                measureTimes.Add(measureTime);
                alignmentConfidences.Add(alignmentConfidence);
            }
            
            AlignmentMetaData metaData = new AlignmentMetaData(measureIndexes.ToArray(), measureTimes.ToArray(), alignmentConfidences.ToArray());
            this.AlignmentMetaDataInfo = metaData;        
        }
    }
    
    #region IRateable implementation 
    string IRateable.RateableId { get { return SongId; } }
    RatingMeta IRateable.MetaData { get { return SongMeta; } }
    #endregion
}
