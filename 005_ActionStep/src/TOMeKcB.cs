using System.IO;

/// <summary>
/// Songs whose audio is a file on this device: ARQeWPf tells whether the song's audio link names
/// a file that exists here, which is then played instead of loading the link.
/// </summary>
public static class TOMeKcB
{
    public static bool ARQeWPf(Song song)
    {
        return song.SongAudioLink != null && !string.IsNullOrEmpty(song.SongAudioLink.AudioURL) && File.Exists(song.SongAudioLink.AudioURL);
    }
}
