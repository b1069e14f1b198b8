/*
 * Debug overlay that shows the frame rate, a version line and either a performance-recording
 * notice or the playback-to-mic latency figures. Update counts frames, and every 60 frames it
 * computes the average FPS, resets the counters and calls OnFPSUpdate. OnFPSUpdate shows or hides
 * the panel through the CanvasGroup and raises FPSUpdateEvent for listeners. The texts are
 * refreshed only when Game.CheatModeWithPerfectScores is off, and the panel is hidden while it is
 * on.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class DevMonitor : MonoBehaviour
{
	[SerializeField]
	private Text FPSDisplayText;

	[SerializeField]
	private Text playbackStatusText;

	[SerializeField]
	private Text VersionInfoText;

	private float accumulatedFrameTime;

	private int frameCount;

	private CanvasGroup canvasGroup;

	public float FPS { get; private set; }

	public static event System.Action<float> FPSUpdateEvent;

	private void Awake()
	{
		// Keeps only the part of ApiAddress after the first "//", so the address must contain "//"
		// or indexing [1] throws.
		VersionInfoText.text = string.Format("{0} - {1}", ApiAddresses.ApiAddress.Split(new string[1] { "//" }, System.StringSplitOptions.None)[1], ChannelNativeTools.GetApplicationVersion());
	}

	private void OnEnable()
	{
		// RequireComponent guarantees a CanvasGroup exists, and ShowContents depends on this
		// reference being set here before the first FPS update.
		canvasGroup = GetComponent<CanvasGroup>();
	}

	private void Update()
	{
		accumulatedFrameTime += Time.deltaTime;
		frameCount++;
		if (frameCount >= 60)
		{
			// This is the average over the 60-frame window. For example, 60 frames taking 1.2 s in
			// total give 50.0 FPS.
			FPS = ((float)frameCount / accumulatedFrameTime);
			frameCount = 0;
			accumulatedFrameTime = 0f;
			OnFPSUpdate();
			if (!Game.CheatModeWithPerfectScores)
			{
				FPSDisplayText.text = FPS.ToString("n1");
				Drasaren.WelEvaluator.WelEvaluator welEvaluator = LanleTor.SongPlayback.GetInstance().GetWelEvaluator();
				if (welEvaluator.recordPerformances)
				{
					playbackStatusText.text = string.Format("RECORDING PERFORMANCES\nUse headphones and do not pause during performance.\nYou can re-start the song at any time.\nSend 'perfect'/flawless performances from DevMenu.");
				}
				else
				{
					// Latencies are shown in milliseconds, and the recording branch above replaces
					// this text while the evaluator records performances.
					playbackStatusText.text = string.Format("Playback to mic delay\nCurrent: {0} ms\nReliablity: {1}\nPlayback audible: {2}\nDefault w/ headphones: {3} ms", LatencyManager.RoundTripLatency.TotalMilliseconds, welEvaluator.roundTripLatencyEstimateReliability, LatencyManager.PlaybackAudibleInMic, LatencyManager.NonAdaptingRoundTripLatency.TotalMilliseconds);
				}
			}
		}
	}

	private void ShowContents(bool show)
	{
		// Hiding by alpha and raycast blocking leaves the component enabled, so Update keeps
		// counting frames and can show the panel again later.
		canvasGroup.alpha = (show ? 1f : 0f);
		canvasGroup.blocksRaycasts = show;
	}

	private void OnFPSUpdate()
	{
		ShowContents(!Game.CheatModeWithPerfectScores);
		if (DevMonitor.FPSUpdateEvent != null)
		{
			DevMonitor.FPSUpdateEvent(FPS);
		}
	}
}
