/*
 * Classifies an audio link by host and rewrites cloud-storage share links into direct download
 * form, returning them in an AudioUrlDetails. Hosts are checked in a fixed order (SoundCloud,
 * Dropbox, Google Drive, OneDrive, then the YouTube pattern) and the first match wins; anything
 * else is treated as a plain compressed-audio URL. The class also pulls a YouTube video id and a
 * lower-case domain name from a URL.
 */
using System;
using System.Text.RegularExpressions;

public static class UrlParser
{
    /// <summary>
    /// Group 1 is the video id. Example: "youtube.com/watch?v=abc123" matches "watch?v=" and gives
    /// "abc123"; "youtu.be/xyz" gives "xyz".
    /// </summary>
    private const string YouTubePattern = @"youtu(?:\.be|be\.com)/(?:.*v(?:/|=)|(?:.*/)?)([a-zA-Z0-9-_]+)";

    /// <summary>
    /// url must not be null, since the host checks call ToLower on it.
    /// </summary>
    public static AudioUrlDetails ParseAudioUrl(string url)
    {
        // Host checks are plain substring tests anywhere in the URL, so an earlier branch wins if
        // several hosts appear.
        AudioUrlDetails details = new AudioUrlDetails();

        // Check if it's a SoundCloud link
        if (IsSoundCloudLink(url))
        {
            details.AudioURL = url; // Use the original URL for SoundCloud links
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.SoundCloud;
            details.DomainType = AudioUrlDetails.AudioUrlDomains.SoundCloud;
        }
        else if (IsDropboxLink(url))
        {
            details.AudioURL = ModifyDropboxUrlForDownload(url);
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.CompressedAudioFile;
            details.DomainType = AudioUrlDetails.AudioUrlDomains.Dropbox;
        }
        else if (IsGoogleDriveLink(url))
        {
            details.AudioURL = ModifyGoogleDriveLinkForDownload(url);
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.CompressedAudioFile;
            details.DomainType = AudioUrlDetails.AudioUrlDomains.GoogleDrive;
        }
        else if (IsOneDriveLink(url))
        {
            details.AudioURL = ModifyOneDriveLinkForDownload(url);
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.CompressedAudioFile;
            details.DomainType = AudioUrlDetails.AudioUrlDomains.OneDrive;
        }
        else if (IsYouTubeLink(url))
        {
            details.AudioURL = url;
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.YouTube;
            // YouTube links keep their URL and get no known domain.
            details.DomainType = AudioUrlDetails.AudioUrlDomains.Unknown;
        }
        else
        {
            details.AudioURL = url;
            details.AudioUrlType = AudioUrlDetails.AudioUrlTypes.CompressedAudioFile;
            details.DomainType = AudioUrlDetails.AudioUrlDomains.Unknown;
        }

        return details;
    }

    /// <summary>
    /// Get YouTube Video Id from YouTube URL.
    /// </summary>    
    public static string GetVideoIdFromUrl(string url)
    {
        Match match = new Regex(YouTubePattern).Match(url);
        // Returns an empty string when the pattern finds no id.
        return match.Success ? match.Groups[1].Value : string.Empty;
    }

    private static bool IsSoundCloudLink(string url)
    {
        // Lower-casing makes the host test ignore case.
        return url.ToLower().Contains("soundcloud.com");
    }

    private static bool IsDropboxLink(string url)
    {
        return url.ToLower().Contains("dropbox.com");
    }

    private static bool IsOneDriveLink(string url)
    {
        return url.ToLower().Contains("onedrive.live.com");
    }

    private static bool IsGoogleDriveLink(string url)
    {
        return url.ToLower().Contains("drive.google.com");
    }

    private static bool IsYouTubeLink(string url)
    {
        return Regex.Match(url, YouTubePattern).Success;
    }

    private static string ModifyDropboxUrlForDownload(string url)
    {
        // The whole URL is lower-cased before "dl=0" becomes "dl=1".
        return url.ToLower().Replace("dl=0", "dl=1");
    }

    private static string ModifyOneDriveLinkForDownload(string url)
    {
        // The whole URL is lower-cased before "redir?" becomes "download?".
        return url.ToLower().Replace("redir?", "download?");
    }

    private static string ModifyGoogleDriveLinkForDownload(string url)
    {
        string fileId = String.Empty;

        // Check for the format https://drive.google.com/open?id=FILE_ID
        if (url.Contains("?id="))
        {
            // Example: "open?id=ABC&usp=x" keeps the text after "?id=" and cuts at the first "&",
            // giving "ABC".
            int idIndex = url.IndexOf("?id=");
            fileId = url.Substring(idIndex + "?id=".Length);
            if (fileId.IndexOf("&") > 0)
            {
                fileId = fileId.Substring(0, fileId.IndexOf("&"));
            }
        }
        else
        {
            // Check for the format https://drive.google.com/file/d/FILE_ID/view?usp=sharing
            string fileIdStart = "/file/d/";
            int index = url.IndexOf(fileIdStart);
            if (index != -1)
            {
                // Example: ".../file/d/ABC/view?usp=sharing" keeps what follows "/file/d/" up to
                // the next slash, giving "ABC".
                fileId = url.Substring(index + fileIdStart.Length);

                int endIndex = fileId.IndexOf("/");
                if (endIndex != -1)
                {
                    fileId = fileId.Substring(0, endIndex);
                }
            }
        }

        // If valid fileId was found, construct the direct download link
        if (!string.IsNullOrEmpty(fileId))
        {
            // Both recognised formats end in the same direct download form built from the id.
            return "https://drive.google.com/uc?export=download&id=" + fileId;
        }

        // An empty or missing id leaves the link unchanged.
        return url; // Return original url if format not recognized
    }

    /// <summary>
    /// Extracts the base domain name from the given URL 
    /// e.g. "https://www.soundcloud.com/user/track-name" -> "soundcloud.com".
    /// </summary>       
    public static string ExtractDomainFromUrl(string url)
    {
        if (url == null)
        {
            return "unknown";
        }

        Match match = Regex.Match(url, @"^(?:https?:\/\/)?(?:[^@\/\n]+@)?(?:www\.)?([^:\/\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!match.Success)
        {
            return "unknown";
        }

        return match.Groups[1].Value.ToLower();
    }
}
