/*
 * Wraps a native audio file as loaded audio and reports its duration from it. On disposal it
 * releases the file and then runs an optional callback.
 */
using System;
using Drasaren.WelEvaluator.Chroma;

public class NativeLoadedAudio : LoadedAudio
{
    private NativeAudioFile _file;
    private Action _onDispose;

    public NativeLoadedAudio(NativeAudioFile file, Action onDispose, AudioLink.AudioInfo? metaData) {
        if(file == null)
            throw new ArgumentNullException("file");
        _file = file;
        _onDispose = onDispose;
        MetaData = metaData;
    }

    public NativeAudioFile AudioFile {
        get {
            return _file;
        }
    }

    public override TimeSpan Duration {
        get {
            return AudioFile.Duration;
        }
    }

    public override void Dispose() {
        Disposable.SafeDispose(ref _file);
        if(_onDispose != null) {
            _onDispose();
            // Cleared after the first call, so disposing twice runs the callback only once.
            _onDispose = null;
        }

        GC.SuppressFinalize(this);
    }
}
