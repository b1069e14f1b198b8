using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Used for playing back full screen movies on IOS and Android
/// </summary>
public static class PrivarenMoviePlayer
{
	private const string API_BASE_URL = "/TutorialVideos/";
	private const string VIDEO_EXTENSION = ".mp4";

	/// <summary>
	/// Ensures the url is correctly specified, then initializes a full screen video. Ensures the video can be cancelled.
	/// </summary>
	/// <param name="sourceUrl">Source URL.</param>
	/// <param name="finishCallback">Finish callback.</param>
	public static void PlayFullScreenVideo(string sourceUrl, Action finishCallback = null)
	{
		YoUtils.RemoveModalScreenBackButtonHandler();

		// The caller's string is kept for analytics, while sourceUrl becomes the built address.
		string videoUrl = sourceUrl;

		sourceUrl = ConstructVideoPath(sourceUrl);

		AnalyticsService.LogEvent("Video Started", new Dictionary<string, object>()
		{
			{ "Video Url", videoUrl }
		}, true, true);

		// The class is static, so a scene object runs the coroutine.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(BeginVideoPlayback(sourceUrl, (skipped) =>
		{
			FinishVideo(videoUrl, skipped, finishCallback);
		}));
	}

	/// <summary>
	/// Log event on video completion.
	/// </summary>
	/// <param name="sourceUrl"></param>
	/// <param name="wasSkipped"></param>
	/// <param name="finishCallback"></param>
	private static void FinishVideo(string sourceUrl, bool wasSkipped, Action finishCallback)
	{
		AnalyticsService.LogEvent("Video Finished", new Dictionary<string, object>()
		{
			{ "Video Url", sourceUrl },
			{ "Video Skipped", wasSkipped }
		}, true, true);

		// Analytics is logged before the caller's callback runs.
		if (finishCallback != null)
		{
			finishCallback();
		}

		if (PlatformDefines.Android && !PlatformDefines.Editor)
        {
         		PluginMsgHandler.getInst().InitializeHandler();
        }
	}

	/// <summary>
	/// Starts the video and yields until the video has finished playing back or has been cancelled.
	/// </summary>
	/// <returns>The video playback.</returns>
	/// <param name="sourceUrl">Source URL.</param>
	/// <param name="finishCallback">Finish callback.</param>
	private static IEnumerator BeginVideoPlayback(string sourceUrl, Action<bool> finishCallback)
	{
		GenericWaitingScreen.StartWaiting(null, "Loading...", false, null);

		// Timed from before playback, so loading and the half-second delay count toward the
		// 20-second threshold below.
		DateTime startedAt = DateTime.UtcNow;

		bool isVideoPlaying = true;

		// EveryApplicationPause emits true on pause and false on resume, so the wait below ends
		// when the app resumes.
		IDisposable stopVideoDisposable = UniRx.Observable
			.EveryApplicationPause()
			.Subscribe(shouldStopVideo =>
			{
				isVideoPlaying = shouldStopVideo;
			});

		try
		{
			Handheld.PlayFullScreenMovie(sourceUrl, Color.black, FullScreenMovieControlMode.Full);
		}
		catch (Exception e)
		{
			Debug.LogWarningFormat("PrivarenMoviePlayer BeginVideoPlayback Exception {0}", e.Message);
			// A failed start ends the wait at once and is reported as skipped.
			isVideoPlaying = false;
		}

		// Workaround for Android. no finish callback OR cancel callbacks so we need to wait until the video either stops
		// being focused OR the message box timeout elapses.
		yield return new WaitUntil(() => !isVideoPlaying);

		// Dispose subscription to game pause event
		stopVideoDisposable.Dispose();

		// Prevent reentrant exception on Android by delaying subsequent menu screen transition
		yield return new WaitForSeconds(0.5f);

		GenericWaitingScreen.StopWaiting(null);

		if (finishCallback != null)
		{
			// Example: a video closed 19 seconds in has 19.5 s elapsed after the delay, so it
			// counts as skipped.
			var skipped = (DateTime.UtcNow - startedAt).TotalSeconds < 20;
			finishCallback(skipped);
		}

		// Sometimes playing a video will stop returning clicks on menu. Logging the current screen causes StateMachine
		// to re-enable menu clicks???
		MenuManagerAnalytics.LogScreen(true);
	}

	/// <summary>
	/// Construct the full CDN--requires the full link to get up and running. This only requires the specific path to the
	/// video.
	/// </summary>
	/// <returns>The video path.</returns>
	/// <param name="fileName">File name.</param>
	private static string ConstructVideoPath(string fileName)
	{
		return ApiAddresses.CloudFrontBaseUrl
		+ API_BASE_URL
		+ GetFileName(fileName)
		+ VIDEO_EXTENSION;
	}

	/// <summary>
	/// Strips out the http portion, as well as the video file extension. Perfomrs initial sanitization. Then returns
	/// the file. FileName.m4v.
	/// </summary>
	/// <returns>The file name.</returns>
	/// <param name="filePath">File path.</param>
	private static string GetFileName(string filePath)
	{
		// Only .mp4 and .ogv are stripped, then the last path segment is kept. "a/b/Intro.mp4"
		// gives "Intro", and the path built from it ends in "/TutorialVideos/Intro.mp4". Any other
		// extension stays, giving names like "Intro.m4v.mp4".
		if (filePath.EndsWith(VIDEO_EXTENSION) || filePath.EndsWith(".ogv"))
		{
			filePath = filePath.Remove(filePath.LastIndexOf('.'));
		}

		var components = filePath.Split('/');
		var file = components[components.Length - 1];

		return file;
	}
	
	private static void MessageForRestrictedPlayback(string message, Action<bool> finishCallback)
	{
		DateTime startedAt = DateTime.UtcNow;

		// Playback restricted messaging for when full screen playback is unsupported -- show dialog with info
		GenericChoicePopup.Show("Video playback", message, new string[] { "Continue" }, (int? arg1) =>
		{
			// Only the first button reports back; a null choice leaves the callback uncalled.
			if (arg1 == 0)
			{
				// Skip video
				if (finishCallback != null)
				{
					var skipped = (DateTime.UtcNow - startedAt).TotalSeconds < 20;
					finishCallback(skipped);
				}
			}
		}, false
		);
	}
}
