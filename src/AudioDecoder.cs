using System;
using System.IO;
using System.Linq;
using Analysis;
using UniRx;
using UnityEngine;

/// <summary>
/// Static helper class for decoding downloaded files via native API
/// </summary>
public static class AudioDecoder
{
	private static int tempFileIndex = 0; 

	/// <summary>
	/// Decode a downloaded file and return a representation of it as a NativeAudioFile
	/// On Android, if the file cannot be opened directly, it is decoded into a temporary file
	/// </summary>
	/// <param name="download"> Downloaded file </param>
	/// <returns> Observed DecodingResult, holding the audio file and a cleanup action for the
	/// temporary file, if one was created</returns>
	public static UniRx.IObservable<DecodingResult> DecodeFile(Privaren.Networking.Download download)
	{
		// The download is opened directly first; that result has no cleanup action.
		try
		{
			var similarityMatrix = OpenAudioFile((NativeFileRegion.Handle)download);
			var parameters = new DecodingResult(similarityMatrix, null);
			return Observable.Return<DecodingResult>(parameters);
		}
		catch
		{
			// Only Android has the decode fallback; elsewhere the original exception propagates.
			if (!PlatformDefines.Android)
			{
				throw;
			}
			// Deletes the whole temporary directory, including earlier decoded files, then
			// recreates it.
			ClearTemporaryDirectory();
			CreateTemporaryDirectory();

			// The counter gives each fallback a new file name within this process and starts again
			// at 0 on every launch.
			var text = "tmp_" + tempFileIndex;
			tempFileIndex++;
			var decodedPath = System.IO.Path.Combine(GetTemporaryDirectory(), text);
			// The file is opened only after the Android decode emits. The caller runs
			// CleanupAction to delete the decoded WAV when done.
			return Observable.Select<UniRx.Unit, DecodingResult>(AndroidAudioDecoder.DecodeFileToWav(download.Filename, decodedPath), new Func<UniRx.Unit, DecodingResult>(unit => new DecodingResult(OpenAudioFile((NativeFileRegion.Handle)decodedPath), () => DeleteFile(decodedPath))));
		}
	}

	/// <summary>
	/// A missing file or a failed delete is silently ignored.
	/// </summary>
	private static void DeleteFile (string path)
	{
		if (System.IO.File.Exists (path)) {
			try {
				System.IO.File.Delete (path);
			} catch (Exception) {

			}
		}
	}
	
	private static NativeAudioFile OpenAudioFile (NativeFileRegion.Handle handle)
	{
		// Half the sample rate, never below 16384: 48000 Hz gives 24000, 22050 Hz gives 16384.
		int bufferSize = AudioEngine.SampleRate / 2;
		bufferSize = Math.Max (16384, bufferSize);
		
		var file = new NativeAudioFile (handle, bufferSize, true, null);
		
		return file;
	}

	private static string GetTemporaryDirectory ()
	{
		return FileStorage.GetTempPath ();
	}

	private static void CreateTemporaryDirectory ()
	{
		var text = GetTemporaryDirectory ();
		if (!string.IsNullOrEmpty (text) && !System.IO.Directory.Exists (text)) {
			try {
				System.IO.Directory.CreateDirectory (text);
			} catch (Exception ex) {
				UnityEngine.Debug.LogWarning ("Could not create temporary directory for files, exception = " + ex);
			}
		}
	}
	private static void ClearTemporaryDirectory ()
	{
		var text = GetTemporaryDirectory ();
		if (!string.IsNullOrEmpty (text) && System.IO.Directory.Exists (text)) {
			try {
				System.IO.Directory.Delete (text, true);
			} catch (Exception ex) {
				UnityEngine.Debug.LogWarning (string.Concat (new object[]
				{
					"Could not delete temporary files from ", 
					text, 
					", got exception = ", 
					ex
				}));
			}
		}
	}

	//Wrapper for returning decoding result
	public class DecodingResult
	{
		public readonly NativeAudioFile AudioFile;
		public readonly Action CleanupAction;
		public DecodingResult(NativeAudioFile audioFile, Action cleanupAction)
		{
			AudioFile = audioFile;
			CleanupAction = cleanupAction;
		}
	}
}
