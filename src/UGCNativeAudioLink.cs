/*
 * Wraps a native audio file as a UGCAudioLink that owns the file and disposes of it when the file
 * is replaced or the link is disposed.
 */
using System;

public class UGCNativeAudioLink : UGCAudioLink
{
    private NativeAudioFile audioFile;

    private Action onDispose;

    public UGCNativeAudioLink(NativeAudioFile file, Action onDispose, AudioLink.TrackInfo? metaData)
    {
        if (file == null)
        {
            throw new ArgumentNullException("file");
        }
        this.audioFile = file;
        this.onDispose = onDispose;
        this.MetaData = metaData;
    }

    public NativeAudioFile AudioFile
    {
        get
        {
            return this.audioFile;
        }
        set
        {
            // The previous file is disposed of before the new one is stored.
            Disposable.SafeDispose<NativeAudioFile>(ref this.audioFile);
            this.audioFile = value;
        }
    }

    public override TimeSpan Duration
    {
        get
        {
            return this.AudioFile.Duration;
        }
    }

    public override void Dispose()
    {
        // onDispose runs at most once because it is cleared after the call, and SuppressFinalize
        // stops the base finalizer from disposing again.
        Disposable.SafeDispose<NativeAudioFile>(ref this.audioFile);
        if (this.onDispose != null)
        {
            this.onDispose();
            this.onDispose = null;
        }
        GC.SuppressFinalize(this);
    }
}
