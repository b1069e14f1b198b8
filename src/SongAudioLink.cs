/*
 * Describes where a song's audio comes from: a URL plus its link type, with JSON names for the
 * url, type and extracted audio data id fields. Links are built from an API song id (full or
 * preview OGG path, with syllabus version parameters added), from any URL through
 * MediaUrlProcessor, or by JSON deserialization, which logs a warning when a URL carries no
 * supported type.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using UnityEngine;
using Privaren.Networking;

public class SongAudioLink : IEquatable<SongAudioLink>
{
    public enum AudioLinkType
    {
        Unsupported,
        CompressedAudioFile,
        SoundCloud,
        YouTube,
        InteractiveVideo
    }
    public struct AudioMetaData
    {
        public AudioMetaData(BackingTrackLoader.SoundcloudTrack track)
        {
            Title = track.Title;
            // Artist stays null when the track has no user.
            Artist = ((track.User == null) ? null : track.User.Username);
            StreamUrl = track.StreamUrl;
        }

        public string Title
        {
            get; set;
        }

        public string Artist
        {
            get; set;
        }

        public string StreamUrl
        {
            get; set;
        }
    }
    public enum AudioDomainType
    {
        Unknown,
        SoundCloud,
        Dropbox,
        GoogleDrive,
        OneDrive,
        YouTube
    }

    [JsonProperty("url")]
    public string AudioURL { get; set; }

    [JsonProperty("type")]
    public AudioLinkType AudioUrlType { get; set; }

    [JsonProperty("extracted_audio_data_id")]
    public string ExtractedAudioDataId { get; set; }

    public AudioDomainType DomainType { get; set; }

    public SongAudioLink()
    {
    }

    /// <summary>
    /// Copies the URL, link type and domain type; ExtractedAudioDataId is left unset on the new
    /// instance.
    /// </summary>
    public SongAudioLink Clone()
    {
        var result = new SongAudioLink();
        result.AudioURL = AudioURL;
        result.AudioUrlType = AudioUrlType;
        result.DomainType = DomainType;
        return result;
    }

    public static SongAudioLink FromSongId(string songId)
    {
        // For song id "abc" the path is /songs/audio/ogg/abc on the API address; SyllabusManager
        // then adds its version parameters to the builder before it becomes a URI string.
        UrlBuilder urlBuilder = new UrlBuilder(PrivarenSettings.ApiAddress, "/songs/audio/ogg/" + songId, null, null);
        SyllabusManager.AddSyllabusVersionParameters(urlBuilder);
        var result = new SongAudioLink();
        result.AudioURL = urlBuilder.ToUri().ToString();
        result.AudioUrlType = AudioLinkType.CompressedAudioFile;
        return result;
    }

    /// <summary>
    /// Gives the same result as FromSongId.
    /// </summary>
    public static SongAudioLink CreateFullSongLink(string songId)
    {
        return FromSongId(songId);
    }

    /// <summary>
    /// The preview clip of a song, served next to the full audio.
    /// </summary>
    public static SongAudioLink CreatePreviewSongLink(string songId)
    {
        UrlBuilder urlBuilder = new UrlBuilder(PrivarenSettings.ApiAddress, "/songs/audio/preview/ogg/" + songId, null, null);
        SyllabusManager.AddSyllabusVersionParameters(urlBuilder);
        var result = new SongAudioLink();
        result.AudioURL = urlBuilder.ToUri().ToString();
        result.AudioUrlType = AudioLinkType.CompressedAudioFile;
        return result;
    }

    /// <summary>
    /// Choosing the link type and domain is left to MediaUrlProcessor.
    /// </summary>
    public static SongAudioLink FromUrl(string url)
    {
        return MediaUrlProcessor.ProcessUrl(url);
    }

    [OnDeserialized]
    public void HandleDeserialized(StreamingContext context)
    {
        // Runs after Json.NET fills the object and only logs, leaving the link unchanged; an empty
        // URL with Unsupported type gives no warning.
        if (!string.IsNullOrEmpty(AudioURL) && AudioUrlType == AudioLinkType.Unsupported) { Debug.LogWarning("Song audio link has unsupported type for url: " + AudioURL); }
    }

    /// <summary>
    /// Only URL and link type take part; DomainType and ExtractedAudioDataId are ignored.
    /// </summary>
    public bool Equals(SongAudioLink other)
    {
        return other != null && AudioURL == other.AudioURL && AudioUrlType == other.AudioUrlType;
    }
}
