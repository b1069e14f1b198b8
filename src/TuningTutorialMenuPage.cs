using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles states of the tuning tutorial menu that shows the tuning instructions/messages for beginner players.
/// </summary>
public class TuningTutorialMenuPage : SimpleMenuPage<TuningTutorialMenuPage>
{
	#region Constants
	private const float TransitionSpeed = 4;
	#endregion

	#region Events
	/// <summary>
	/// Called when the skip button is pressed.
	/// </summary>
	public static event Action OnTuningTutorialSkipPressed;

	/// <summary>
	/// Called when the screen is closed either from user action or automatically.
	/// </summary>
	public static event Action OnTuningTutorialClosed;
	#endregion

	#region Public fields
	/// <summary>
	/// Parent game object under which the messages will be created.
	/// </summary>
	public LayoutGroup messageGroup;

	/// <summary>
	/// The prefab that will be instantiated for each tutorial message.
	/// </summary>
	public TuningTutorialMessage messagePrefab;

	/// <summary>
	/// The animation that contains the screen instructions.
	/// </summary>
	public CanvasGroup instructions;

	/// <summary>
	/// The animation that contains the final checkmark.
	/// </summary>
	public CanvasGroup finalCheckmark;

	/// <summary>
	/// The continue button canvas group.
	/// </summary>
	public CanvasGroup continueButton;

	/// <summary>
	/// The skip button canvas group.
	/// </summary>
	public CanvasGroup skipButton;
	#endregion

	#region Public properties
	/// <summary>
	/// Video URL to be displayed on this screen.
	/// </summary>
	public string VideoUrl { get; set; }
	#endregion

	#region Private fields
	/// <summary>
	/// List of tuning messages that have displayed.
	/// </summary>
	private List<TuningTutorialMessage> messages = new List<TuningTutorialMessage>();
	#endregion

	#region Life cycle
	private void Start ()
	{
		// Make sure we don't see any flash of text
		// before we call ShowContinueButton
		finalCheckmark.gameObject.SetActive(false);
		continueButton.gameObject.SetActive(false);
		// Alpha 0 makes the later fade-ins start from fully transparent.
		finalCheckmark.alpha = 0;
		continueButton.alpha = 0;
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Adds the given message and shows a checkmark before the previous message.
	/// </summary>
	public void AddMessage (string message)
	{
		// Each new message marks the previous one done; the last message gets its checkmark from
		// nowhere here.
		if (messages.Count > 0)
		{
			messages[messages.Count - 1].ShowCheckmark(true);
		}

		TuningTutorialMessage tutorialMessage = messageGroup.transform.InstantiateAndPrepare(messagePrefab, false, null);
		messages.Add(tutorialMessage);

		tutorialMessage.text.text = message;
	}

	/// <summary>
	/// Shows the continue button in place of the skip stuning button.
	/// </summary>
	public void ShowContinueButton ()
	{
		// We want to switch these two simultaneously
		skipButton.FadeOut(TransitionSpeed, null);
		// The skip button fades out alongside the crossfade, but the continue button waits until
		// the crossfade completes.
		instructions.SwapTo(finalCheckmark, TransitionSpeed, () =>
		{
			continueButton.FadeIn(TransitionSpeed, null);
		});
	}

	/// <summary>
	/// Triggered when the skip tuning button is pressed.
	/// </summary>
	public void OnSkipPressed ()
	{
		if (OnTuningTutorialSkipPressed != null)
		{
			// Raised before the skip menu opens, so it fires even when the user then declines to
			// skip.
			OnTuningTutorialSkipPressed();
		}

		SkipTuningMenuPage.Show(skipReason =>
		{
			// Any other reason leaves the tutorial running.
			if (skipReason == TunerSettingsHandler.TunerSettingsPref.Skipped || skipReason == TunerSettingsHandler.TunerSettingsPref.NoInstrument)
			{
				// Only dismiss if skipping
				if (TuningTutorial.Instance != null)
				{
					// The tutorial object may already be gone, e.g. after it destroyed itself on
					// finishing.
					TuningTutorial.Instance.FinishTutorial(false);
				}
				CloseTutorial (skipReason);
			}
		});
	}

	/// <summary>
	/// Called when the OK / Continue button is pressed.
	/// </summary>
	public void OnContinuePressed ()
	{
		MarketingOptInViewController.ShowOnboarding(false, false);

		CloseTutorial (TunerSettingsHandler.TunerSettingsPref.Tuned);
	}

	/// <summary>
	/// Called when the Replay Video button is pressed.
	/// </summary>
	public void OnReplayVideoPressed ()
	{
		TuningTutorialAnalytics.ReplayVideoClicked ();
		// Analytics record the press even when no video URL was set and nothing plays.
		if (!string.IsNullOrEmpty(VideoUrl))
		{
			PrivarenMoviePlayer.PlayFullScreenVideo(VideoUrl, null);
		}
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Closes this tutorial screen and broadcasts the skip/tuned event.
	/// </summary>
	/// <param name="skipReason">The reason why we skipped or why we finished.</param>
	private void CloseTutorial (TunerSettingsHandler.TunerSettingsPref skipReason)
	{
		if (OnTuningTutorialClosed != null)
		{
			// Listeners hear of the close before the page closes, the tuner hides and the skip
			// reason is reported.
			OnTuningTutorialClosed();
		}

		Close();
		TunerMenuPage.Hide();

		TuningOnboarding.Skip (skipReason);
	}
	#endregion

	#region Inherited methods
	public override void OnBackPressed ()
	{
		// Back acts like the skip button and opens the same skip menu.
		OnSkipPressed();
	}
	#endregion
}
