using UnityEngine;

/// <summary>
/// Plays tutorial videos full screen and logs "Video Started" and "Video Finished" analytics events
/// around each playback.
/// </summary>
public static class PrivarenMoviePlayer
{
	public static void PlayVideo(string route, System.Action onFinishVideoPlayback = null)
	{
		RJAPdPf.YeQHJKB();

		string url = GetVideoUrl(route);

		Analytics.LogEvent(
			"Video Started",
			"Game",
			string.Empty,
			new System.Collections.Generic.Dictionary<string, string>()
			{
				{"Video Url", route},
			},
			true,
			true
		);

		// The finish event and the caller's callback both run only after the post-playback delay,
		// once the loading screen is hidden.
		BeginVideoPlayback(url, skipped => FinishVideoPlayback(route, skipped, onFinishVideoPlayback));
	}

	private static void FinishVideoPlayback(string route, bool skipped, System.Action onFinishVideoPlayback)
	{
		Analytics.LogEvent(
			"Video Finished",
			"Game",
			string.Empty,
			new System.Collections.Generic.Dictionary<string, string>()
			{
				{ "Video Url", route },
				{ "Video Skipped", skipped.ToString() },
			},
			true,
			true
		);

		if (onFinishVideoPlayback != null)
		{
			onFinishVideoPlayback();
		}

		if (PlatformDefines.Android && !PlatformDefines.Editor)
		{
			PluginMsgHandler.getInst().InitializeHandler();
		}
	}

	private static void BeginVideoPlayback(string url, System.Action<bool> onFinishVideoPlayback)
	{
		GenericWaitingScreen.StartWaiting(null, "Loading...", true, false, null);

		AudioEngine audioEngine = AudioEngine.Instance;
		// Captured once before playback so the re-enable after the video matches the disable, even
		// if the MIDI setting changes meanwhile.
		bool isIOSAndUsingMidiOutput = PrivarenSettings.IsAutomaticMidiEnabled && PlatformDefines.IOS;

		// disable MIDI output before video playback on iOS
		if (isIOSAndUsingMidiOutput)
		{
			audioEngine.SetPlayerSynthEnabled(false);
		}

		System.DateTime playCallDateTime = System.DateTime.UtcNow;

		// delay to allow loading screen to show
		CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 0.2f, () =>
		{
			try
			{
				Handheld.PlayFullScreenMovie(url, Color.black, FullScreenMovieControlMode.Full);
			}
			catch (System.Exception)
			{
				Debug.LogWarning("PrivarenMoviePlayer BeginVideoPlayback Exception");
			}

			// delay to allow audio engine to recover after video playback
			CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 0.5f, () =>
			{
				// reenable output on iOS
				if (isIOSAndUsingMidiOutput)
				{
					audioEngine.SetPlayerSynthEnabled(true);
				}

				GenericWaitingScreen.StopWaiting();

				if (onFinishVideoPlayback != null)
				{
							// for videos requiring internet connection
							// sometimes the user goes forward right away
							// if player might have been skipped immediately, trigger error message
							bool playerMightHaveBeenSkipped = (System.DateTime.UtcNow - playCallDateTime).TotalSeconds < 20;

					// Elapsed time includes the 0.2 s and 0.5 s delays. For example, a return
					// after 15 s gives true, and one after 25 s gives false.
					onFinishVideoPlayback(playerMightHaveBeenSkipped);
				}

						MenuManagerAnalytics.LogScreen(true);
			});
		});
	}

	private const string VideoFolder = "/TutorialVideos/";
	private const string VideoExtension = ".mp4";

	private static string GetVideoUrl(string route)
	{
		// For example, route "lessons/intro.mp4" gives CloudFrontBaseUrl +
		// "/TutorialVideos/intro.mp4".
		return PrivarenSettings.CloudFrontBaseUrl + VideoFolder + GetVideoName(route) + VideoExtension;
	}

	private static string GetVideoName(string route)
	{
		// Only .mp4 and .ogv are stripped. Any other extension stays in the name and gets ".mp4"
		// appended.
		if (route.EndsWith(VideoExtension) || route.EndsWith(".ogv"))
		{
			route = route.Remove(route.LastIndexOf('.'));
		}

		string[] array = route.Split('/');

		// With no '/', the whole route is the name. A null route throws at EndsWith before any
		// analytics event is logged.
		return array[array.Length - 1];
	}

	private static void ShowVideoPlaybackPopup(string message, System.Action<bool> onFinishVideoPlayback)
	{
		// Same 20 s rule as playback, timed from when the popup is shown.
		System.DateTime playCallDateTime = System.DateTime.UtcNow;
		GenericChoicePopup.Show("Video playback", message, new string[1] { "Continue" }, delegate(int? button)
		{
			// Only the "Continue" button runs the callback. Any other result leaves it uncalled.
			if (button == 0)
			{
				if (onFinishVideoPlayback != null)
				{
					// for videos requiring internet connection
					// sometimes the user goes forward right away
					// if player might have been skipped immediately, trigger error message
					bool playerMightHaveBeenSkipped = (System.DateTime.UtcNow - playCallDateTime).TotalSeconds < 20;

					onFinishVideoPlayback(playerMightHaveBeenSkipped);
				}
			}
		}, false);
	}
}
