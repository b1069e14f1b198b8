/*
 * Turns a user-supplied song link into a SongAudioLink. ProcessUrl runs the host checks in a fixed
 * order. It rewrites share links of the three file hosts into direct-download links and keeps
 * SoundCloud and YouTube links unchanged under their own link types. GetYouTubeVideoId and
 * GetDomain are standalone helpers that pull the video id, or the lower-cased host, out of a URL;
 * ProcessUrl calls neither.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public static class MediaUrlProcessor
{
	private const string YoutubeURLSearchPattern = @"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)";

	/// <summary>
	/// Checks run in order and the first match wins. Host checks are substring tests on the whole
	/// URL, query included. Unmatched URLs pass through unchanged as compressed audio.
	/// </summary>
	public static SongAudioLink ProcessUrl(string url)
	{
		// Every branch sets all three fields, so the returned link never keeps a default link
		// type.
		SongAudioLink result = new SongAudioLink();
		// The YouTube check runs after every host check, so a YouTube link that mentions a file
		// host anywhere in its text takes that host's branch.
		if (IsSoundCloudUrl(url))
		{
			result.AudioURL = url;
			result.AudioUrlType = SongAudioLink.AudioLinkType.SoundCloud;
			result.DomainType = SongAudioLink.AudioDomainType.SoundCloud;
		}
		else if (IsDropboxUrl(url))
		{
			result.AudioURL = GetDropboxDownloadUrl(url);
			result.AudioUrlType = SongAudioLink.AudioLinkType.CompressedAudioFile;
			result.DomainType = SongAudioLink.AudioDomainType.Dropbox;
		}
		else if (IsGoogleDriveUrl(url))
		{
			result.AudioURL = GetGoogleDriveDownloadUrl(url);
			result.AudioUrlType = SongAudioLink.AudioLinkType.CompressedAudioFile;
			result.DomainType = SongAudioLink.AudioDomainType.GoogleDrive;
		}
		else if (IsOneDriveUrl(url))
		{
			result.AudioURL = GetOneDriveDownloadUrl(url);
			result.AudioUrlType = SongAudioLink.AudioLinkType.CompressedAudioFile;
			result.DomainType = SongAudioLink.AudioDomainType.OneDrive;
		}
		else if (IsYouTubeUrl(url))
		{
			result.AudioURL = url;
			result.AudioUrlType = SongAudioLink.AudioLinkType.YouTube;
			// YouTube links get no domain type of their own; only the link type tells them apart
			// from unmatched URLs.
			result.DomainType = SongAudioLink.AudioDomainType.Unknown;
		}
		else
		{
			result.AudioURL = url;
			result.AudioUrlType = SongAudioLink.AudioLinkType.CompressedAudioFile;
			result.DomainType = SongAudioLink.AudioDomainType.Unknown;
		}
		return result;
	}

	public static string GetYouTubeVideoId(string youTubeUrl)
	{
		// Group 1 holds the id: "youtu.be/abc123" and "youtube.com/watch?v=abc123" both give
		// "abc123". Returns an empty string when nothing matches.
		Match match = new Regex(@"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)").Match(youTubeUrl);
		return match.Success ? match.Groups[1].Value : string.Empty;
	}

	private static bool IsSoundCloudUrl(string url)
	{
		// url must not be null: ToLower is called on it before any check can reject it.
		return url.ToLower().Contains("soundcloud.com");
	}

	private static bool IsDropboxUrl(string url)
	{
		return url.ToLower().Contains("dropbox.com");
	}

	private static bool IsOneDriveUrl(string url)
	{
		return url.ToLower().Contains("onedrive.live.com");
	}

	private static bool IsGoogleDriveUrl(string url)
	{
		return url.ToLower().Contains("drive.google.com");
	}

	private static bool IsYouTubeUrl(string url)
	{
		// Unlike the host checks, this match is case-sensitive, so a host written in capitals
		// falls through to the unmatched branch.
		return Regex.Match(url, @"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)").Success;
	}

	/// <summary>
	/// A query with dl=0 becomes dl=1, and every occurrence is replaced; a link without dl=0 is
	/// only lowercased.
	/// </summary>
	private static string GetDropboxDownloadUrl(string url)
	{
		// The whole URL is lowercased, so mixed-case path or query parts change too.
		return url.ToLower().Replace("dl=0", "dl=1");
	}

	private static string GetOneDriveDownloadUrl(string url)
	{
		// Also lowercases the whole URL before swapping "redir?" for "download?".
		return url.ToLower().Replace("redir?", "download?");
	}

	/// <summary>
	/// The id comes from an ?id= query value cut at the next &amp;, or from the segment after
	/// /file/d/ cut at the next slash. For /file/d/abc/view the id is abc, and a URL that yields no
	/// id is returned unchanged.
	/// </summary>
	private static string GetGoogleDriveDownloadUrl(string url)
	{
		string fileId = string.Empty;
		// Only an id that is the first query parameter is found here; a query of the form
		// ?x=1&id=abc has no ?id= and goes to the path check.
		if (url.Contains("?id="))
		{
			int idIndex = url.IndexOf("?id=");
			fileId = url.Substring(idIndex + "?id=".Length);
			if (fileId.IndexOf("&") > 0)
			{
				fileId = fileId.Substring(0, fileId.IndexOf("&"));
			}
		}
		else
		{
			string pathMarker = "/file/d/";
			int markerIndex = url.IndexOf(pathMarker);
			if (markerIndex != -1)
			{
				fileId = url.Substring(markerIndex + pathMarker.Length);
				int slashIndex = fileId.IndexOf("/");
				if (slashIndex != -1)
				{
					fileId = fileId.Substring(0, slashIndex);
				}
			}
		}
		if (!string.IsNullOrEmpty(fileId))
		{
			return "https://drive.google.com/uc?export=download&id=" + fileId;
		}
		return url;
	}

	public static string GetDomain(string url)
	{
		if (url != null)
		{
			Match match = Regex.Match(url, "^(?:https?:\\/\\/)?(?:[^@\\/\\n]+@)?(?:www\\.)?([^:\\/\\n]+)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!match.Success)
			{
				// Empty input, or input that starts with a slash or colon, leaves group 1 nothing
				// to match and lands here.
				return "unknown";
			}
			return match.Groups[1].Value.ToLower();
		}
		return "unknown";
	}
}
