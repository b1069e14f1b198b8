using System;
using System.IO;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

//! @file

/*! @brief Class used for decoding audio through Android platform native code. */
public static class AndroidAudioDecoder
{
	private static AndroidJavaClass s_wavDecoder;

	/*! @brief Decode mp3 or m4a audio to WAV audio.
	 *
	 * @param sourcePath Full path to source file.
	 * @param destinationPath Full path to destination file.
	 * @return Future that is ready when the decoding is done.
	 */
	public static IObservable<Unit> DecodeFileToWav(string sourcePath, string destinationPath)
	{
		// The Java class is created on the main thread the first time only; later calls reuse the
		// cached instance.
		IObservable<AndroidJavaClass> initWavDecoder = s_wavDecoder == null ?
			Observable.Start(() => s_wavDecoder = new AndroidJavaClass("com.privaren.privarennative.WavWriter"), Scheduler.MainThread) :
			Observable.Return(s_wavDecoder);

		Action<AndroidJavaClass> decodeFile = wavDecoder =>
		{
			// Decode must be called with JNI attacher for multithreaded access to work
			using (var JNIAttacher = new JNIRegisteredThread.JNIThreadAttacher())
			{
				// Runs on a thread-pool thread, so the thread must stay attached to the JVM for
				// the whole call; a false result becomes an IOException in the returned
				// observable.
				if (!wavDecoder.CallStatic<bool>("DecodeToFile", new object[] { sourcePath, destinationPath }))
					throw new System.IO.IOException(string.Format("Failed to decode to WAV from {0} to {1}", sourcePath, destinationPath));
			}
		};

		// The lambda parameter shadows the static field and holds whichever class instance the
		// first step produced.
		return initWavDecoder.ContinueWith(s_wavDecoder =>
			Observable.Start(() => decodeFile(s_wavDecoder),
				Scheduler.ThreadPool));
	}
}
