/*
 * Turns a download into a native audio file, exposed as an observable. The direct attempt emits
 * immediately with no cleanup action. On Android, a failure falls back to decoding the file to WAV
 * in a temporary directory, and that result carries an action that deletes the temp file. Callers
 * should run CleanupAction only when it is not null.
 */
using System.IO;
using UniRx;
using UnityEngine;
using Privaren.Networking;

public static class NetworkUtility {
    private static int s_currentTempFileid;

    public static IObservable<AudioFileResult> CreateTempFileSafe(Download download) {
        string currentTempFile;
        try {
            var file = CreateNativeFile(download);
            return Observable.Return(new AudioFileResult(file, null));
        }
        catch {

            // Other platforms have no fallback, so the original exception propagates.
            if (!PlatformDefines.Android) {
                throw;
            }

            // The first fallback in a process run clears leftovers from earlier runs. The counter
            // then makes each name unique, for example tmp_0 and then tmp_1.
            if (s_currentTempFileid == 0) {
                PurgeTempDirectory();
            }

            CreateTemporaryDirectory();

            var tmpFileName = "tmp_" + s_currentTempFileid;
            s_currentTempFileid++;
            currentTempFile = Path.Combine(TemporaryDirectory, tmpFileName);
            return AndroidAudioDecoder.DecodeFileToWav(download.Filename, currentTempFile)
                .Select((u) => new AudioFileResult(CreateNativeFile(currentTempFile), () => DeleteTempFile(currentTempFile)));
        }
    }

    /// <summary>
    /// Deletion failures are swallowed, so this cleanup does not throw.
    /// </summary>
    private static void DeleteTempFile(string filename) {
        if (File.Exists(filename)) {
            try {
                File.Delete(filename);
            }
            catch (System.Exception) {
            }
        }
    }

    /// <summary>
    /// Sample rate is half the engine rate, so 48000 becomes 24000.
    /// </summary>
    private static NativeAudioFile CreateNativeFile(NativeFileRegion.Handle fileHandle) {
        var sampleRate = AudioEngine.SampleRate / 2;
        return new NativeAudioFile(fileHandle, sampleRate, true, null);
    }

    private static string TemporaryDirectory {
        get { return FileStorage.GetTempPath(); }
    }

    /// <summary>
    /// Creation errors are only logged and do not stop the fallback.
    /// </summary>
    private static void CreateTemporaryDirectory() {
        string tempDirectory = TemporaryDirectory;
        if (!string.IsNullOrEmpty(tempDirectory) && !Directory.Exists(tempDirectory)) {
            try {
                Directory.CreateDirectory(tempDirectory);
            }
            catch (System.Exception e) {
                Debug.LogWarning("Could not create temporary directory for files, exception = " + e);
            }
        }
    }

    /// <summary>
    /// Failures are only logged, and an empty temp path skips the purge.
    /// </summary>
    private static void PurgeTempDirectory() {
        string tempDirectory = TemporaryDirectory;
        if (!string.IsNullOrEmpty(tempDirectory) && Directory.Exists(tempDirectory)) {
            try {
                Directory.Delete(tempDirectory, true);
            }
            catch (System.Exception e) {
                Debug.LogWarning("Could not delete temporary files from " + tempDirectory + ", got exception = " + e);
            }
        }
    }


    public class AudioFileResult {

        public readonly NativeAudioFile AudioFile;
        public readonly System.Action CleanupAction;

        public AudioFileResult(NativeAudioFile audioFile, System.Action cleanupAction) {
            AudioFile = audioFile;
            CleanupAction = cleanupAction;
        }
    }
}
