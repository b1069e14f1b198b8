using System;
using System.IO;
using System.Text;

/// <summary>
/// Names of the files the song creator keeps. A transcription of a web source is kept under a name
/// made from its URL: the video id of a YouTube URL, else the last part of the URL's path.
/// </summary>
public static class SongFile
{
    /// <summary>
    /// "https://www.youtube.com/watch?v=abc123" gives "abc123". Characters not allowed in a file
    /// name become '_'.
    /// </summary>
    public static string GetTranscriptionSourceFileNameFromHttpUrl(string url)
    {
        string name = MediaUrlProcessor.GetYouTubeVideoId(url);
        if (string.IsNullOrEmpty(name))
        {
            Uri uri;
            name = Uri.TryCreate(url, UriKind.Absolute, out uri) ? Path.GetFileName(uri.AbsolutePath) : url;
        }
        var fileName = new StringBuilder(name);
        foreach (char invalid in Path.GetInvalidFileNameChars())
        {
            fileName.Replace(invalid, '_');
        }
        return fileName.ToString();
    }
}
