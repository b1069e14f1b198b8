using System;

/// <summary>
/// The audio a song is played along with, in one of its forms; the backing track player picks its
/// playback source by the form (a decoded audio file is an Mp3Song). Backing tracks are shared
/// through ReferenceCounted handles: the last handle released disposes the track and what it holds.
/// </summary>
public abstract class BackingTrackSong : IDisposable
{
    /// <summary>How long the track plays.</summary>
    public abstract TimeSpan Duration { get; }

    public abstract void Dispose();
}
