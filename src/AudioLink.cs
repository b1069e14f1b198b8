using System;
using Newtonsoft.Json;
using Privaren.Networking;


/// <summary>
/// Contains an URL to a song's audio file and its URL type.
/// </summary>
public class AudioLink : IEquatable<AudioLink>
{
	/// <summary>
	/// Unsupported is the default value, so a link deserialized without "type" ends up Unsupported.
	/// </summary>
	public enum AudioUrlTypes
	{
		Unsupported,
		CompressedAudioFile,
		SoundCloud,
		YouTube,
		InteractiveVideo
	}

	public enum DomainTypes
	{
		Unknown,
		SoundCloud,
		Dropbox,
		GoogleDrive,
		OneDrive,
		YouTube
	}

	public struct TrackInfo
	{
		public TrackInfo(BackingTrackLoader.SoundcloudTrack track) : this()
		{
			Title = track.Title;
			Artist = track.User == null ? null : track.User.Username;
			StreamUrl = track.StreamUrl;
		}

		public string Title { get; set; }

		public string Artist { get; set; }

		public string StreamUrl { get; set; }
	}

	/// <summary>
	/// The file name is appended to these paths. For example, "a.ogg" becomes ApiAddress +
	/// "/songs/audio/ogg/a.ogg", plus syllabus version parameters.
	/// </summary>
	private const string AudioPath = "/songs/audio/ogg/";

	private const string PreviewAudioPath = "/songs/audio/preview/ogg/";

	/// <summary>
	/// URL to an audio file.
	/// </summary>
	[JsonProperty("url")]
	public string AudioURL { get; set; }

	[JsonProperty("type")]
	public AudioUrlTypes AudioUrlType { get; set; }

	/// <summary>
	/// Extracted audio data identifier.
	/// </summary>
	[JsonProperty("extracted_audio_data_id")]
	public string ExtractedAudioDataId { get; set; }

	public DomainTypes DomainType { get; set; }

	/// <summary>
	/// Creates a copy of this instance.
	/// </summary>
	/// <returns>Returns a copy with the same URL, URL type and domain type.</returns>
	public AudioLink Clone()
	{
		return new AudioLink
		{
			AudioURL = AudioURL,
			AudioUrlType = AudioUrlType,
			DomainType = DomainType
		};
	}

	public static AudioLink CreateSongAudioLink(string fileName)
	{
		return CreateApiAudioLink(AudioPath + fileName);
	}

	public static AudioLink CreatePreviewAudioLink(string fileName)
	{
		return CreateApiAudioLink(PreviewAudioPath + fileName);
	}

	public static AudioLink FromUrl(string url)
	{
		// Classified as SongAudioLink does it; both have the same link and domain types.
		SongAudioLink link = MediaUrlProcessor.ProcessUrl(url);
		return new AudioLink { AudioURL = link.AudioURL, AudioUrlType = (AudioUrlTypes)link.AudioUrlType, DomainType = (DomainTypes)link.DomainType };
	}

	/// <summary>
	/// Called after deserializing a song from JSON.
	/// </summary>
	[System.Runtime.Serialization.OnDeserialized]
	public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
	{
		// This only logs a warning. The type stays Unsupported, and BackingTrack.Fetch will reject
		// the link.
		if (!string.IsNullOrEmpty(AudioURL) && AudioUrlType == AudioUrlTypes.Unsupported)
		{
			UnityEngine.Debug.LogWarning("Song audio link has unsupported type for url: " + AudioURL);
		}
	}

	/// <summary>
	/// Only the URL and URL type are compared. DomainType and ExtractedAudioDataId do not affect
	/// equality.
	/// </summary>
	public bool Equals(AudioLink other)
	{
		return other != null && AudioURL == other.AudioURL && AudioUrlType == other.AudioUrlType;
	}

	/// <summary>
	/// API links are always CompressedAudioFile and keep the default DomainType, so
	/// BackingTrack.Fetch loads them as user files rather than through the backend.
	/// </summary>
	private static AudioLink CreateApiAudioLink(string path)
	{
		UrlBuilder urlBuilder = new UrlBuilder(ApiAddresses.ApiAddress, path);
		SyllabusManager.AddSyllabusVersionParameters(urlBuilder);
		return new AudioLink
		{
			AudioURL = urlBuilder.ToUri().ToString(),
			AudioUrlType = AudioUrlTypes.CompressedAudioFile
		};
	}
}
