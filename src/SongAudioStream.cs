/*
 * Base for playable song audio: subclasses supply duration and disposal, and the finalizer calls
 * Dispose if the owner never did.
 */
using System;
using UniRx;
using Privaren.Utilities;

public abstract class SongAudioStream : IDisposable
{
    public abstract TimeSpan Duration { get; }
    public abstract void Dispose();

    protected SongAudioStream()
    {
    }

    public SongAudioLink.AudioMetaData? MetaData { get; protected set; }

    ~SongAudioStream()
    {
        Dispose();
    }
}
