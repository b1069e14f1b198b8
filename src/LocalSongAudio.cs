using System.IO;

/// <summary>
/// Songs whose audio is a file on this device: IsAvailable tells whether the song's audio link names
/// a file that exists here, which is then played instead of loading the link.
/// </summary>
public static class LocalSongAudio
{
    public static bool IsAvailable(Song song)
    {
        return song.SongAudioLink != null && !string.IsNullOrEmpty(song.SongAudioLink.AudioURL) && File.Exists(song.SongAudioLink.AudioURL);
    }
}
