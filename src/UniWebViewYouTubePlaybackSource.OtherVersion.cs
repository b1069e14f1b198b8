/*
 * Plays a YouTube video inside a UniWebView and turns the page's reports into
 * YouTubePlaybackSource state. Open builds the view, loads generated HTML and returns an
 * observable. That observable waits for the load to finish, then up to five seconds for a complete
 * bundled message, then for EnsureVideoPlayability, and disposes the source on any error. An
 * Updater component asks the page for a bundled message every frame through injected JavaScript.
 * HandleUniWebViewMessage parses the query arguments into error code, player state, playback
 * position and, once, duration, rates and pixel ratio. VideoGUIPositioner maps canvas coordinates
 * to web view insets and shows or hides the view.
 */
using System;
using System.Globalization;
using System.Linq;
using UniRx;
using UnityEngine;

public class UniWebViewYouTubePlaybackSource : YouTubePlaybackSource
{
	private const float CanvasWidth = 1600f;

	private const float CanvasHeight = 900f;

	private const string JavaScriptCode = "\n\tfunction sendBundledMessageToUniWebView(reqTime)\n\t{\n\t\tvar message = \"bundledMessage\" +\n\t\t\t\"?devicePixelRatio=\" + window.devicePixelRatio +\n\t\t\t\"&duration=\" + this.duration +\n\t\t\t\"&playbackRates=\" + this.playbackRates +\n\t\t\t\"&errorCode=\" + this.errorCode +\n\t\t\t\"&playerState=\" + this.playerState +\n\t\t\t\"&playbackRates=\" + this.playbackRates.join() +\n\t\t\t\"&jsNow=\" + performance.now() +\n\t\t\t\"&requestTime=\" + reqTime +\n\t\t\t\"&currentPlaybackPosition=\" + player.getCurrentTime();\n\t    window.location.href = \"uniwebview://\" + message;\n\t}\n";

	private GameObject webViewGo;

	private UniWebView webView;

	/// <summary>
	/// True from LoadHTMLString until the load-complete event; EvalJS drops scripts in the
	/// meantime.
	/// </summary>
	private bool webViewLoading;

	/// <summary>
	/// Set by the first message that carries pixel ratio and duration; OpenVideo waits on it.
	/// </summary>
	private bool playerReady;

	/// <summary>
	/// Pixel ratio reported by the page; on Android the video size from
	/// SetVideoInsetsBasedOnUICoords is divided by it.
	/// </summary>
	private float devicePixelRatio = 1f;

	private VideoGUIPositioner guiPositioner;

	/// <summary>
	/// The hider is added only on Android. The view stays hidden after loading because auto-show is
	/// off, and the Updater starts polling as soon as it is added.
	/// </summary>
	public UniWebViewYouTubePlaybackSource()
	{
		webViewGo = new GameObject();
		webViewGo.name = "UniWebViewYouTubePlayer";
		webView = webViewGo.AddComponent<UniWebView>();
		if (PlatformDefines.Android)
		{
			UniWebViewHider web = webViewGo.AddComponent<UniWebViewHider>();
			web.SetView(webView);
		}
		webView.OnLoadComplete += HandleWebViewOnLoadComplete;
		webView.OnReceivedMessage += HandleUniWebViewMessage;
		webView.autoShowWhenLoadComplete = false;
		webView.openLinksInExternalBrowser = true;
		webView.immersiveMode = ((!PlatformDefines.Android) ? false : true);
		webView.zoomEnable = false;
		webView.bouncesEnable = false;
		webView.backButtonEnable = false;
		webView.toolBarShow = false;
		webView.SetHorizontalScrollBarShow(false);
		webView.SetVerticalScrollBarShow(false);
		Updater updater = webViewGo.AddComponent<Updater>();
		updater.parent = this;
	}

	/// <summary>
	/// Also called by the finalizer; the null checks mean repeated calls do nothing after the
	/// first.
	/// </summary>
	public override void Dispose()
	{
		if (webViewGo != null && webView != null)
		{
			webView.Stop();
			webView.OnLoadComplete -= HandleWebViewOnLoadComplete;
			webView.OnReceivedMessage -= HandleUniWebViewMessage;
			Debug.Log("Marking web view gameobject for destruction");
			UnityObjectDestroyer.Destroy(webViewGo);
			UnityObjectDestroyer.Destroy(webView);
			webView = null;
			webViewGo = null;
		}
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Only one positioner can exist at a time: while one exists this returns null, and disposing
	/// it clears the field so a new one can be made.
	/// </summary>
	public override IYoutubeGUIPositioner GetGUIPositioner()
	{
		if (guiPositioner != null)
		{
			return null;
		}
		guiPositioner = new VideoGUIPositioner(this);
		return guiPositioner;
	}

	protected override void EvalJS(string script)
	{
		if (!(webView == null) && !webViewLoading)
		{
			webView.EvaluatingJavaScript(script);
		}
	}

	/// <summary>
	/// The top inset is 14.5% and the bottom 55% of screen height, and the video fills the rest at
	/// 4:3, pushed against the right edge. Example, 2000x1000 screen: top 145, bottom 550, height
	/// 305, width 406, left 1594.
	/// </summary>
	private static UniWebView.Insets GetVideoInsets()
	{
		int num = (int)((float)ScreenDimensions.screenHeight * 0.145f);
		int num2 = (int)((float)ScreenDimensions.screenHeight * 0.55f);
		int videoHeight = ScreenDimensions.screenHeight - num2 - num;
		int videoWidth = 4 * videoHeight / 3;
		int num3 = ScreenDimensions.screenWidth - videoWidth;
		return new UniWebView.Insets(num, num3, num2, 0);
	}

	/// <summary>
	/// Scales canvas units to pixels per axis; the view's size is uiPosition scaled and its
	/// top-left corner is minus the offset scaled. Example, 3200x1800 screen on the 1600x900 canvas
	/// (scale 2), uiPosition (400,225), offset (-400,-80): top 160, left 800, bottom 1190, right
	/// 1600, returning (800,450).
	/// </summary>
	private Vector2 SetVideoInsetsBasedOnUICoords(Vector2 uiPosition, Vector2 canvasSize, Vector2 offset)
	{
		double num = (double)ScreenDimensions.screenWidth / (double)canvasSize.x;
		double num2 = (double)ScreenDimensions.screenHeight / (double)canvasSize.y;
		int num3 = (int)(uiPosition.x * num);
		int num4 = (int)(uiPosition.y * num2);
		int num5 = (int)(offset.x * num);
		int num6 = (int)(offset.y * num2);
		int num7 = -num6;
		int num8 = ScreenDimensions.screenWidth + num5 - num3;
		int num9 = ScreenDimensions.screenHeight + num6 - num4;
		int num10 = -num5;
		if (webView != null)
		{
			webView.insets = new UniWebView.Insets(num7, num10, num9, num8);
		}
		int num11 = ScreenDimensions.screenWidth - num8 - num10;
		int num12 = ScreenDimensions.screenHeight - num7 - num9;
		if (PlatformDefines.Android)
		{
			return new Vector2((float)num11 / devicePixelRatio, (float)num12 / devicePixelRatio);
		}
		return new Vector2(num11, num12);
	}

	/// <summary>
	/// Shrinks the view to a single pixel at the top-right corner instead of a zero-sized area.
	/// </summary>
	private static UniWebView.Insets GetHiddenVideoInsets()
	{
		return new UniWebView.Insets(0, ScreenDimensions.screenWidth - 1, ScreenDimensions.screenHeight - 1, 0);
	}

	/// <summary>
	/// Each call builds a fresh source with its own web view and starts loading right away.
	/// </summary>
	public static UniRx.IObservable<YouTubePlaybackSource> Open(string youTubePageUrl, Vector2 uiPosition = default(Vector2))
	{
		return new UniWebViewYouTubePlaybackSource().OpenVideo(youTubePageUrl);
	}

	private UniRx.IObservable<YouTubePlaybackSource> OpenVideo(string youTubePageUrl)
	{
		webView.insets = GetVideoInsets();
		int videoHeight = ScreenDimensions.screenHeight - (webView.insets.bottom + webView.insets.top);
		int videoWidth = ScreenDimensions.screenWidth - (webView.insets.left + webView.insets.right);
		playerReady = false;
		webView.SetHeaderField("Referer", "https://music.example");
		string htmlContent = GetHtmlContent(videoWidth, videoHeight, youTubePageUrl, JavaScriptCode);
		webView.LoadHTMLString(htmlContent, "https://music.example");
		webViewLoading = true;
		// A timeout or any other error in the chain disposes the source; success emits this object
		// as the result.
		return WaitFor(() => !webViewLoading).SelectMany(WaitFor(() => playerReady).Timeout(TimeSpan.FromSeconds(5.0))).ContinueWith(EnsureVideoPlayability()).DoOnError(delegate
		{
			Dispose();
		})
			.Select((UniRx.Unit _) => (YouTubePlaybackSource)this);
	}

	/// <summary>
	/// Only this source's view clears the flag. The success value is only logged, so a failed load
	/// still ends the wait.
	/// </summary>
	private void HandleWebViewOnLoadComplete(UniWebView webView, bool success, string errorMessage)
	{
		if (!(this.webView != webView))
		{
			Debug.Log("WebView loading success: " + success + ", errorMessage = " + errorMessage);
			webViewLoading = false;
		}
	}

	private delegate bool TryParser<T>(string value, out T result);

	private static double[] TryGetPlaybackRates(UniWebViewMessage uri, string key)
	{
		string value;
		if (uri.args.TryGetValue(key, out value))
		{
			return ParsePlaybackRates(value);
		}
		return null;
	}

	/// <summary>
	/// Splits on commas and strips brackets, braces and spaces, keeping only the pieces that parse:
	/// "[0.5,1,abc]" gives {0.5, 1}, and an empty string gives an empty array.
	/// </summary>
	private static double[] ParsePlaybackRates(string jsonArr)
	{
		try
		{
			return (from s in jsonArr.Split(',')
				select s.Trim('[', ']', '{', '}', ' ')).SelectMany(delegate(string s)
				{
					double rate;
					return TryParseInvariantDouble(s, out rate) ? new double[1] { rate } : new double[0];
				}).ToArray();
		}
		catch
		{
			Debug.LogError("Got invalid data for supported playback rates: " + jsonArr ?? "null");
			return null;
		}
	}

	private void ReportReadyToProcessNewMessage()
	{
		// Sends the current DSP ticks to the page, which echoes them as requestTime so the
		// position report can be tied to when it was requested.
		EvalJS(string.Format("sendBundledMessageToUniWebView(\"{0}\");", DSPTime.Now.Ticks));
	}

	// The page writes numbers with a dot whatever the device's locale.
	private static bool TryParseInvariantDouble(string value, out double result)
	{
		return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}

	private static bool TryParseInvariantFloat(string value, out float result)
	{
		return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}

	/// <summary>
	/// Returns null when the key is missing or the value fails to parse, so each field is handled
	/// on its own.
	/// </summary>
	private static T? TryGet<T>(TryParser<T> tryParser, UniWebViewMessage uri, string key) where T : struct
	{
		string value;
		T result;
		if (uri.args.TryGetValue(key, out value) && tryParser(value, out result))
		{
			return result;
		}
		return null;
	}

	private void HandleUniWebViewMessage(UniWebView webView, UniWebViewMessage uri)
	{
		// Messages from other views or with another path are ignored.
		if (!(this.webView != webView) && !(uri.path != "bundledMessage"))
		{
			int? num = TryGet<int>(int.TryParse, uri, "errorCode");
			if (num.HasValue)
			{
				YouTubeErrorCode value = IntToError(num.Value);
				if (value != base.ErrorCode)
				{
					Debug.Log("errorCode: " + value);
					base.ErrorCode = value;
				}
			}
			int? num2 = TryGet<int>(int.TryParse, uri, "playerState");
			if (num2.HasValue)
			{
				YouTubePlayerState youTubePlayerState = (YouTubePlayerState)num2.Value;
				if (youTubePlayerState != base.PlayerState)
				{
					Debug.Log("Setting state to " + youTubePlayerState);
					base.PlayerState = youTubePlayerState;
				}
			}
			double? num3 = TryGet<double>(TryParseInvariantDouble, uri, "currentPlaybackPosition");
			double? num4 = TryGet<double>(TryParseInvariantDouble, uri, "jsNow");
			long? num5 = TryGet<long>(long.TryParse, uri, "requestTime");
			// A position is reported only when the position, the page time and the request time
			// all parse.
			if (num3.HasValue && num4.HasValue && num5.HasValue)
			{
				ReportPlaybackPosition(TimeExtensions.SecondsToTimeSpan(num3.Value), DSPTime.FromNativeTicks(num5.Value), num4.Value);
			}
			// After readiness these fields are not read again, so the duration and rates stay as
			// they were in the first complete message.
			if (playerReady)
			{
				return;
			}
			// Missing rates fall back to normal speed alone, so readiness then depends only on
			// pixel ratio and duration.
			double[] array = TryGetPlaybackRates(uri, "playbackRates") ?? new double[1]
			{
				1.0
			};
			float? num6 = TryGet<float>(TryParseInvariantFloat, uri, "devicePixelRatio");
			double? num7 = TryGet<double>(TryParseInvariantDouble, uri, "duration");
			if (array != null && num6.HasValue && num7.HasValue)
			{
				devicePixelRatio = num6.Value;
				base.Duration = TimeExtensions.SecondsToTimeSpan(num7.Value);
				base.SupportedPlaybackRates = array;
				playerReady = true;
				playerReady = true;
				Debug.LogFormat("YouTube player is ready, video duration: {0}, devicePixelRatio: {1}, supported playback rates: [{2}]", Duration, devicePixelRatio, string.Join(", ", array.Select((double s) => s.ToString()).ToArray()));
			}
		}
	}

	/// <summary>
	/// Runs Dispose if the source is collected without an explicit call; Dispose's SuppressFinalize
	/// stops this after one.
	/// </summary>
	~UniWebViewYouTubePlaybackSource()
	{
		Dispose();
	}

	/// <summary>
	/// Lives on the web view's game object, so polling stops when Dispose destroys that object.
	/// </summary>
	public class Updater : MonoBehaviour
	{
		public UniWebViewYouTubePlaybackSource parent;

		private void Update()
		{
			parent.ReportReadyToProcessNewMessage();
		}
	}

	private class VideoGUIPositioner : IDisposable, IYoutubeGUIPositioner
	{
		private readonly UniWebViewYouTubePlaybackSource source;

		/// <summary>
		/// Defaults used until Position is called: a 400x225 canvas-unit view with its top-left
		/// corner at (400, 80).
		/// </summary>
		private Vector2 uiPosition = new Vector2(400f, 225f);

		private Vector2 offset = new Vector2(-400f, -80f);

		public Vector2 CanvasSize
		{
			get
			{
				return new Vector2(CanvasWidth, CanvasHeight);
			}
		}

		/// <summary>
		/// Dispose must run to remove this subscription and to free the source's single positioner
		/// slot.
		/// </summary>
		public VideoGUIPositioner(UniWebViewYouTubePlaybackSource source)
		{
			this.source = source;
			MainGameplayController.OnPracticeModeControlsAreOffset += OnPracticeModeControlsAreOffset;
		}

		public void Dispose()
		{
			Show(false);
			source.guiPositioner = null;
			MainGameplayController.OnPracticeModeControlsAreOffset -= OnPracticeModeControlsAreOffset;
		}

		public void Position(Vector2 uiPosition, Vector2 offset)
		{
			this.uiPosition = uiPosition;
			this.offset = offset;
			Vector2 videoSize = source.SetVideoInsetsBasedOnUICoords(this.uiPosition, CanvasSize, this.offset);
			source.ResizeVideo(videoSize);
		}

		/// <summary>
		/// Hiding shrinks the view to one pixel and makes it transparent instead of calling Hide;
		/// showing reapplies the stored position.
		/// </summary>
		public void Show(bool show)
		{
			if (show)
			{
				source.webView.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);
				Vector2 videoSize = source.SetVideoInsetsBasedOnUICoords(uiPosition, CanvasSize, offset);
				source.ResizeVideo(videoSize);
				source.webView.alpha = 1f;
			}
			else
			{
				source.webView.insets = GetHiddenVideoInsets();
				source.webView.alpha = 0f;
			}
		}

		public void OnPracticeModeControlsAreOffset(bool controlsAreOffset)
		{
			// When the controls are offset, the view moves down by 100 canvas units (200 px at
			// scale 2) while the stored offset stays unchanged.
			Vector2 extraOffset = new Vector2(0f, controlsAreOffset ? -100f : 0f);
			Vector2 videoSize = source.SetVideoInsetsBasedOnUICoords(uiPosition, CanvasSize, offset + extraOffset);
			source.ResizeVideo(videoSize);
		}
	}
}
