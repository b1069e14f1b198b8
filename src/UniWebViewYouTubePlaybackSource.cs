using System;
using System.Linq;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class UniWebViewYouTubePlaybackSource : YouTubePlaybackSource {
	
	private GameObject webViewGo;
	private UniWebView webView;
	private bool webViewLoading;
	private bool playerReady;
	private GUIPositioner guiPositioner;

	/// <summary>
	/// Matches the TryParse signatures, so TryGet accepts int.TryParse, long.TryParse or the
	/// invariant parsers below.
	/// </summary>
	private delegate bool TryGetDelegate<T>(string valueStr, out T value);

	/// <summary>
	/// GUIPositioner coordinates are in this canvas. SetVideoInsetsBasedOnUICoords scales them by
	/// the real screen size.
	/// </summary>
	private const float CanvasWidth = 1600;
	private const float CanvasHeight = 900;

	/// <summary>
	/// Stays 1 until the player reports window.devicePixelRatio. On Android it divides the returned
	/// content size.
	/// </summary>
	private float devicePixelRatio = 1.0f;
	private bool disposed = false;

	public UniWebViewYouTubePlaybackSource() {
		webViewGo = new GameObject();
		webViewGo.name = "UniWebViewYouTubePlayer";
		webView = webViewGo.AddComponent<UniWebView>();

		if (PlatformDefines.Android) {
			UniWebViewHider uniWebViewHider = webViewGo.AddComponent<UniWebViewHider>();
			uniWebViewHider.SetView(webView);
		}

		webView.OnLoadComplete += HandleWebViewOnLoadComplete;
		webView.OnReceivedMessage += HandleUniWebViewMessage;
		// Nothing shows on load. GUIPositioner.Show makes the view visible and sets its alpha.
		webView.autoShowWhenLoadComplete = false;
		webView.openLinksInExternalBrowser = true;
		webView.immersiveMode = PlatformDefines.Android;
		webView.zoomEnable = false;
		webView.bouncesEnable = false;
		webView.backButtonEnable = false;
		webView.toolBarShow = false;
		webView.SetHorizontalScrollBarShow(false);
		webView.SetVerticalScrollBarShow(false);

		var updater = webViewGo.AddComponent<Updater>();
		updater.parent = this;
	}

	public class Updater : MonoBehaviour {
		public UniWebViewYouTubePlaybackSource parent;
		private void Update() {
			parent.ReportReadyToProcessNewMessage();
		}
	}

	/// <summary>
	/// The disposed flag makes this run once, whether called directly or from the finalizer. The
	/// Updater is destroyed first, with delay 0, which ends the per-frame polling.
	/// </summary>
	public override void Dispose() {
		if (!disposed) {
			webView.Stop();
			webView.OnLoadComplete -= HandleWebViewOnLoadComplete;
			webView.OnReceivedMessage -= HandleUniWebViewMessage;
			Debug.Log("Marking web view gameobject for destruction");
			UnityObjectDestroyer.Destroy(webViewGo.GetComponent<Updater>(), 0);
			UnityObjectDestroyer.Destroy(webViewGo, 1);
			GC.SuppressFinalize(this);
			disposed = true;
		}
	}
	
	/// <summary>
	/// Only one positioner exists at a time. While one is outstanding this returns null, and its
	/// Dispose clears the field so a new one can be obtained.
	/// </summary>
	public override IYoutubeGUIPositioner GetGUIPositioner() {
		if (guiPositioner != null) {
			return null;
		}

		guiPositioner = new GUIPositioner(this);
		return guiPositioner;
	}

	private class GUIPositioner : IYoutubeGUIPositioner, IDisposable {
		private readonly UniWebViewYouTubePlaybackSource parent;
		public GUIPositioner(UniWebViewYouTubePlaybackSource parent) {
			this.parent    = parent;
			uiPosition     = new Vector2(400, 225);
			prevUiPosition = new Vector2(-400, -80);

			MainGameplayController.OnPracticeModeControlsAreOffset += OnPracticeModeControlsAreOffset;
		}

		public void Dispose() {
			Show(false);
			parent.guiPositioner = null;
			MainGameplayController.OnPracticeModeControlsAreOffset -= OnPracticeModeControlsAreOffset;
		}

		public Vector2 CanvasSize {
			get { return new Vector2(CanvasWidth, CanvasHeight); }
		}

		private Vector2 uiPosition;
		private Vector2 prevUiPosition;
		public void Position(Vector2 newPosition, Vector2 newPrevPosition) {
			uiPosition     = newPosition;
			prevUiPosition = newPrevPosition;

			var contentSize = parent.SetVideoInsetsBasedOnUICoords(uiPosition, CanvasSize, prevUiPosition);
			parent.ResizeVideo(contentSize);
		}
		
		public void Show(bool shown) {
			if (shown) {
				parent.webView.Show(false); // Immediate show, but do not change alpha
				var contentSize = parent.SetVideoInsetsBasedOnUICoords(uiPosition, CanvasSize, prevUiPosition);
				parent.ResizeVideo(contentSize);
				parent.webView.alpha = 1f;
			} else {
				// The insets from GetHiddenVideoInsets shrink the view to a one-pixel area, and
				// alpha 0 makes it invisible.
				parent.webView.insets = GetHiddenVideoInsets();
				parent.webView.alpha = 0.0f;
			}
		}
		
		/// <summary>
		/// The 100-unit shift applies only to this recomputation. prevUiPosition is left unchanged,
		/// so a later Position or Show uses the unshifted value.
		/// </summary>
		public void OnPracticeModeControlsAreOffset(bool newPracticeVariablesAreOffset) {
			var extraOffset   = new Vector2(0, newPracticeVariablesAreOffset ? -100 : 0);
			var contentSize   = parent.SetVideoInsetsBasedOnUICoords(uiPosition, CanvasSize, prevUiPosition + extraOffset);
			parent.ResizeVideo(contentSize);
		}
	}
	
	protected override void EvalJS(string evalStr) {
		// Polls issued before the page finishes loading, or after disposal, are dropped.
		if (webView != null && !webViewLoading && !disposed) {
			webView.EvaluatingJavaScript(evalStr);
		}
	}
	
	~UniWebViewYouTubePlaybackSource() {
		Dispose();
	}

	/// <summary>
	/// Example on a 1600x1000 screen: 145 and 550, widthOnAxis = 1000 − 550 − 145 = 305, widthToAdd
	/// = 4·305/3 = 406 with integer division, and rightInset = 1600 − 406 = 1194.
	/// </summary>
	private static UniWebViewEdgeInsets GetVideoInsets() {
		int bottomInset  = (int)(Screen.height * 0.145f);
		int heightOnAxis = (int)(Screen.height * 0.55f);
		int widthOnAxis  = Screen.height - heightOnAxis - bottomInset;
		int widthToAdd   = 4 * widthOnAxis / 3;
		int rightInset   = Screen.width - widthToAdd;
		var result       = new UniWebViewEdgeInsets(bottomInset, rightInset, heightOnAxis, 0);

		return result;
	}
	
	private Vector2 SetVideoInsetsBasedOnUICoords(Vector2 guiElementPosition, Vector2 guiElementSize, Vector2 fretboardControlsDistanceFromCenter) {
		// (0, 0) is lower-left corner of the screen
		double screenToWorldWidthFactor  = (double)Screen.width / guiElementSize.x;
		double screenToWorldHeightFactor = (double)Screen.height / guiElementSize.y;

		// With the canvas equal to the screen, position (400,225) and previous position (-400,-80)
		// give insets 80, 400, 595 and 800.
		int targetX1 = (int)(guiElementPosition.x * screenToWorldWidthFactor);                   // Right
		int targetY1 = (int)(guiElementPosition.y * screenToWorldHeightFactor);                  // Up
		int targetX2 = (int)(fretboardControlsDistanceFromCenter.x * screenToWorldWidthFactor);  // Left
		int targetY2 = (int)(fretboardControlsDistanceFromCenter.y * screenToWorldHeightFactor); // Down

		// (0, 0) is upper-left corner of the WebView here
		int leftInset   = -targetY2;
		int rightInset  = Screen.width  + targetX2 - targetX1;
		int bottomInset = Screen.height + targetY2 - targetY1;
		int topInset    = -targetX2;

		if (webView != null) {
			webView.insets = new UniWebViewEdgeInsets(leftInset, topInset, bottomInset, rightInset);
		}

		// Recovers the visible size from the insets. In the example above, 1600 − 800 − 400 = 400
		// and 900 − 80 − 595 = 225, so the content is 400x225.
		int insetLeft   = Screen.width - rightInset - topInset;
		int insetBottom = Screen.height - leftInset - bottomInset;

		if (PlatformDefines.Android) {
			return new Vector2(insetLeft / devicePixelRatio, insetBottom / devicePixelRatio);
		} else {
			return new Vector2(insetLeft, insetBottom);
		}
	}

	private static UniWebViewEdgeInsets GetHiddenVideoInsets() {
		return new UniWebViewEdgeInsets(0, Screen.width - 1, Screen.height - 1, 0);
	}

	public static IObservable<YouTubePlaybackSource> Open(string videoId, Vector2 guiPositionOffset = default(Vector2)) {
		var videoSource = new UniWebViewYouTubePlaybackSource ();
		return videoSource.OpenVideo (videoId);
	}

	private IObservable<YouTubePlaybackSource> OpenVideo(string videoId) {
		// The player page is given the pixel size left inside these insets.
		webView.insets = GetVideoInsets();
		var height     = Screen.height - (webView.insets.bottom + webView.insets.top);
		var width      = Screen.width - (webView.insets.left + webView.insets.right);
		playerReady    = false;

		webView.SetHeaderField ("Referer", "https://privaren.com");
		var htmlContent = GetHtmlContent(width, height, videoId, JavaScriptCode);
		webView.LoadHTMLString (htmlContent, "https://privaren.com");
		// HandleWebViewOnLoadComplete clears this flag, which releases the first wait and lets
		// EvalJS run.
		webViewLoading = true;

		// If the player is not ready within five seconds, the chain errors and DoOnError disposes
		// this source.
		return WaitFor  (()        => !webViewLoading)
			.SelectMany (WaitFor(() => playerReady).Timeout(TimeSpan.FromSeconds(5.0)))  // PlayerReady might come way too late to be meaningful anymore
			.ContinueWith(Observable.FromCoroutine(EnsureVideoPlayability))
			.DoOnError  (exception => { Dispose();  })
			.Select     (_         => (YouTubePlaybackSource)this);
	}

	private void HandleWebViewOnLoadComplete(UniWebView view, bool success, string errorMessage) {
		if (webView != view) {
			return;
		}

		Debug.Log ("WebView loading success: " + success + ", errorMessage = " + errorMessage);
		// The flag is cleared on both success and failure; the outcome is only logged.
		webViewLoading = false;
	}

	private static double[] TryGetPlaybackRates(UniWebViewMessage eventArgs, string key) {
		string rawRates;
		if (!eventArgs.args.TryGetValue(key, out rawRates)) {
			return null;
		}

		return ParsePlaybackRates(rawRates);
	}
	/// <summary>
	/// Example: "[0.25, 0.5,1]" splits and trims to "0.25", "0.5" and "1", giving {0.25, 0.5, 1}.
	/// Parts that fail to parse are dropped instead of failing the whole list.
	/// </summary>
	private static double[] ParsePlaybackRates(string rawRates) {
		try {
			return rawRates.Split(',').Select(ch => ch.Trim('[', ']', '{', '}', ' ')).SelectMany(
				part => {
					double result;
					if (TryParseInvariantDouble(part, out result)) {
						return new double[] { result };
					}
					return new double[] {};
				}
			).ToArray();
		} catch {
			Debug.LogError("Got invalid data for supported playback rates: " + rawRates ?? "null");
			return null;
		}
	}

	private void ReportReadyToProcessNewMessage() {
		// The tick count comes back from the page as requestTime, pairing the reported position
		// with the moment this poll was issued.
		var str = string.Format("sendBundledMessageToUniWebView(\"{0}\");", DSPTime.Now.Ticks);
		EvalJS(str);
	}

	private const string JavaScriptCode = @"
	function sendBundledMessageToUniWebView(reqTime)
	{
		if (!playerReady)
		{
			return;
		}

		var message = ""bundledMessage"" +
			""?devicePixelRatio="" + window.devicePixelRatio +
			""&duration="" + this.duration +
			""&errorCode="" + this.errorCode +
			""&playerState="" + this.playerState +
			""&playbackRates="" + this.playbackRates.join() +
			""&jsNow="" + performance.now() +
			""&requestTime="" + reqTime +
			""&currentPlaybackPosition="" + player.getCurrentTime();
	    window.location.href = ""uniwebview://"" + message;
	}
";

	/// <summary>
	/// Invariant culture matches the page's number text, which uses a period as the decimal
	/// separator whatever the device locale.
	/// </summary>
	private static bool TryParseInvariantDouble(string valueStr, out double value) {
		return double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	private static bool TryParseInvariantFloat(string valueStr, out float value) {
		return float.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
	}

	/// <summary>
	/// Returns null when the key is missing or does not parse, so each field is handled
	/// independently.
	/// </summary>
	private static T? TryGet<T>(TryGetDelegate<T> tryGet, UniWebViewMessage eventArgs, string key) where T : struct {
		string rawValue;
		T value;

		if(eventArgs.args.TryGetValue(key, out rawValue) && (tryGet(rawValue, out value))) {
			return value;
		}

		return null;
	}

	private void HandleUniWebViewMessage(UniWebView view, UniWebViewMessage message) {
		if (webView != view || message.path != "bundledMessage") {
			return;
		}

		var errorCode = TryGet<int>(int.TryParse, message, "errorCode"        );
		if (errorCode   != null) {
			var err     = YouTubePlaybackSource.IntToError(errorCode.Value);
			// Assigned only on change, so each change is logged once.
			if (err     != ErrorCode) {
				Debug.Log("errorCode: "         + err);
				ErrorCode = err;
			}
		}

		var playerState = TryGet<int>(int.TryParse, message, "playerState"    );
		if (playerState != null) {
			var newState  = (YouTubePlayerState)playerState.Value;
			if (newState  != PlayerState) {
				Debug.Log ("Setting state to " + newState);
				PlayerState = newState;
			}
		}

		var currentPlaybackPosition = TryGet<double>(TryParseInvariantDouble, message, "currentPlaybackPosition");
		var jsNow            = TryGet<double>(TryParseInvariantDouble, message, "jsNow");
		var requestTime      = TryGet<long>(  long.TryParse, message, "requestTime");
		// The position is reported only when all three values parse. jsNow is the page's
		// performance.now(), and the time is rebuilt from the echoed ticks.
		if (currentPlaybackPosition != null && jsNow != null && requestTime != null) {
			var position     = currentPlaybackPosition.Value.SecondsToTimeSpan();
			var time         = DSPTime.FromNativeTicks(requestTime.Value);
			ReportPlaybackPosition(position, time, jsNow.Value);
		}

		// Readiness latches once devicePixelRatio and duration parse. Rates default to 1.0 when
		// absent, and after readiness these fields are not read again.
		if (!playerReady) {
			var supportedRates = TryGetPlaybackRates(message, "playbackRates") ?? new double[] { 1.0f };
			var pixelRatio     = TryGet<float>(TryParseInvariantFloat,   message, "devicePixelRatio");
			var duration       = TryGet<double>(TryParseInvariantDouble, message, "duration");

			if (supportedRates != null && pixelRatio != null && duration != null) {
				devicePixelRatio       = pixelRatio.Value;

				Duration               = duration.Value.SecondsToTimeSpan();
				SupportedPlaybackRates = supportedRates;
				playerReady            = true;
				playerReady            = true;
				Debug.LogFormat("YouTube player is ready, video duration: {0}, devicePixelRatio: {1}, supported playback rates: [{2}]",
								Duration, devicePixelRatio, string.Join (", ", supportedRates.Select(s => s.ToString()).ToArray()));
			}
		}
	}
}
