using System;
using System.Collections;
using BestHTTP;
using UnityEngine;
using UniRx;
using Utilities;

/// <summary>
/// This handles the tuning tutorial.
/// </summary>
public class TuningTutorial : SingletonBehaviour<TuningTutorial>
{
	/// <summary>
	/// The url of the tutorial message JSON file.
	/// </summary>
	private const string JsonUrl = "/onboarding/tuningTutorials.json";

	/// <summary>
	/// Invoked when a string button is to be hidden or unhidden.
	/// </summary>
	public static event Action<int, bool> OnStringButtonShowToggled;

	/// <summary>
	/// Invoked when a new tuning starts.
	/// </summary>
	public static event Action<bool> OnTuning;

	/// <summary>
	/// The current skill level the player is on.
	/// </summary>
	private SkillLevels skillLevel;

	/// <summary>
	/// The current tutorial.
	/// </summary>
	private Tutorial tutorial;

	/// <summary>
	/// The index of the string currently being tuned.
	/// </summary>
	private int currentString = -1;

	/// <summary>
	/// The number of strings in the current instrument.
	/// </summary>
	private int stringCount;

	/// <summary>
	/// Whether to disable video tutorial or not.
	/// </summary>
	private bool disableVideoTutorial;

	/// <summary>
	/// The subscription to the preloading of voiceovers.
	/// </summary>
	private IDisposable preloadingSubscription;

	/// <summary>
	/// Whether the completion voiceover is left playing when this object is destroyed.
	/// </summary>
	private bool keepCompletionVoiceover;

	/// <summary>
	/// Called when the GameObject is created.
	/// </summary>
	private void Awake ()
	{
		// Awake runs inside AddComponent, so a component created by StartTutorial is registered
		// before DownloadTutorialData is called on it.
		RegisterSingleton();
	}

	/// <summary>
	/// Called when the GameObject is destroyed.
	/// </summary>
	private void OnDestroy ()
	{
		if (!keepCompletionVoiceover)
		{
			AudioEx.StopVoiceovers();
		}
		// OnTunedString is static; without removing the handler, tuning events would still reach
		// this destroyed instance and advance the steps.
		TunerHistory.OnTunedString -= HandleTunedString;
		// Preloading may still be subscribed if the tutorial ends before it completes.
		Disposable.SafeDispose(ref preloadingSubscription);
		UnregisterSingleton();
	}

	/// <summary>
	/// Starts the tuning tutorial.
	/// </summary>
	public static void StartTutorial (SkillLevels skillLevel, bool disableVideoTutorial)
	{
		// Create instance
		TuningTutorial instance = Instance;
		// An existing tutorial is reused; otherwise a new object is created under the menu
		// manager's transform.
		if (instance == null)
		{
			string name = typeof (TuningTutorial).ToString();
			GameObject gameObject = new GameObject(name);
			gameObject.transform.SetParent(MenuManager.Instance.transform);
			instance = gameObject.AddComponent<TuningTutorial>();
		}

		// Start tutorial
		instance.DownloadTutorialData(skillLevel, disableVideoTutorial);
	}


	/// <summary>
	/// Finish the tutorial.
	/// </summary>
	/// <param name="isTuned">If set to <c>true</c> the user finished tuning instead of skipping.</param>
	public void FinishTutorial (bool isTuned)
	{
		if (isTuned)
		{
			// Play the completion voiceover and unload the played voiceovers once it has finished.
			AudioEx.PlayVoiceover(VoiceoverClip.NewbieTuneComplete, UnloadVoiceovers, null);
			keepCompletionVoiceover = true;

			// Show Continue button
			TuningTutorialMenuPage.Instance.ShowContinueButton();
			CompleteTask();
		}
		else
		{
			// When skipped or aborted nothing more is played, so the voiceovers are unloaded right
			// away.
			UnloadVoiceovers();
		}
		if (OnTuning != null)
		{
			// Pairs with OnTuning(true) raised for the first string, so listeners always see the
			// end of the tuning.
			OnTuning(false);
		}
		// OnDestroy then releases the handler, the preload subscription and the singleton.
		Destroy(gameObject);
	}

	/// <summary>
	/// Unloads the played voiceovers.
	/// </summary>
	private void UnloadVoiceovers ()
	{
		if (tutorial != null && tutorial.Voiceovers != null)
		{
			AudioEx.UnloadVoiceovers(tutorial.Voiceovers);
		}
	}

	/// <summary>
	/// Downloads the data for the given skill level and starts the tutorial.
	/// </summary>
	private void DownloadTutorialData (SkillLevels skillLevel, bool disableVideoTutorial)
	{
		// Dim screen
		GenericWaitingScreen.StartWaiting(null, "Loading...", false, null);

		// Save skill level
		this.disableVideoTutorial = disableVideoTutorial;
		this.skillLevel = skillLevel;

		// Download data
		DandelionDownloadRequest request = new DandelionDownloadRequest(JsonUrl, HTTPMethods.Get, ApiAddresses.CloudFrontBaseUrl, true);
		// The waiting screen stays up until OnDownloadTutorialDataFinished runs.
		request.Execute<Tutorial[]>(OnDownloadTutorialDataFinished);
	}

	/// <summary>
	/// Called when we've finished downloading the tutorial.
	/// </summary>
	/// <param name="result">The result of the download request.</param>
	private void OnDownloadTutorialDataFinished (DandelionResult<Tutorial[]> result)
	{
		// Undim screen
		GenericWaitingScreen.StopWaiting(null);

		// Validate tutorial
		tutorial = result.Data != null ? Array.Find(result.Data, t => t.Instrument == ProfileManager.CurrentInstrument) : null;

		// Null when the download failed or no entry matches the current instrument.
		if (tutorial == null)
		{
			// No tutorial data found for the instrument. Short of a failed download, this shouldn't
			// happen as only instruments with tutorial messages can have the skill levels that
			// prompt it to trigger.
			Debug.LogError("No tutorial data found for " + ProfileManager.CurrentInstrument);
			AbortTutorial();
			return;
		}

		stringCount = ProfileManager.CurrentInstrument.GetStringCount();

		// TuneNextString indexes Messages and Voiceovers by string, so each needs at least one
		// entry per string; extras are ignored. A 6-string instrument needs at least 6 of each.
		if (tutorial.Messages.Length < stringCount || tutorial.Voiceovers.Length < stringCount)
		{
			// Voiceover or messages array is set to incorrect length
			Debug.LogError("Invalid tutorial data for " + ProfileManager.CurrentInstrument);
			AbortTutorial();
			return;
		}

		// Preloading runs while the video plays; the subscription is kept so OnDestroy can dispose
		// it.
		preloadingSubscription = AudioEx.PreloadVoiceovers(tutorial.Voiceovers).Subscribe();

		if (disableVideoTutorial)
		{
			ShowTutorial();
		}
		else
		{
			// Play the video before showing the tutorial
			VideoEx.PlayVideo(GetTuningVideo(), ShowTutorial);
		}
	}

	/// <summary>
	/// Shows the tuning tutorial screen and starts tutorial logic.
	/// </summary>
	private void ShowTutorial ()
	{
		// Validate instance
		if (this == null)
		{
			// This can happen when quitting tutorial from the skip tuning menu
			return;
		}

		// Success continues the tutorial; an error falls back to skipping it.
		TunerMenuPage.ShowTutorial().Subscribe(_ => OnTuningScreenOpen(), x => OnTuningScreenError());
	}

	/// <summary>
	/// Called when the tuning screen is opened in tutorial mode.
	/// </summary>
	private void OnTuningScreenOpen ()
	{
		SimpleMenuPage<TuningTutorialMenuPage>.Show();
		// Stored so Replay Video plays the same skill-level video.
		TuningTutorialMenuPage.Instance.VideoUrl = GetTuningVideo();

		// The per-string sequence starts one frame after both pages are shown.
		this.ExecuteAfterFrames(1, HideStringButtons);
	}

	/// <summary>
	/// Called when there is an error downloading the tuning screen with tutorial logic.
	/// </summary>
	private void OnTuningScreenError ()
	{
		// There shouldn't be anything to cause an error here but let's skip the tutorial anyways
		// as the user has already seen the video at that point and they might not want to repeat it
		// if they started over.
		TuningOnboarding.Skip(TuningOnboardingEvent.SkipReason.Unknown);
		TuningOnboarding.Tuned();
	}

	/// <summary>
	/// Stops the tutorial prematurely and shows the vanilla tuner screen.
	/// </summary>
	private void AbortTutorial ()
	{
		// This destroys the tutorial object; the plain tuner shown next does not depend on it.
		FinishTutorial(false);
		TunerMenuPage<TunerMenuPage>.Show(TunerContext.Onboarding, () => TuningOnboarding.Skip(TuningOnboardingEvent.SkipReason.Tuned));
	}

	/// <summary>
	/// Hides the string buttons.
	/// </summary>
	private void HideStringButtons ()
	{
		if (OnStringButtonShowToggled != null)
		{
			// All strings start hidden; currentString is still -1 here.
			for (int i = 0; i < stringCount; i++)
			{
				OnStringButtonShowToggled(i, false);
			}
		}

		// Show hidden buttons after a while
		this.ExecuteAfterRealTimeDelay(0.75f, TuneNextString);
	}

	/// <summary>
	/// Tunes the next string according to the tutorial.
	/// </summary>
	private void TuneNextString ()
	{
		// Starts at -1, so the first call moves to string 0.
		currentString++;

		// The step after the last string ends the tutorial as tuned; with 6 strings, the call
		// after index 5 finishes.
		if (currentString >= ProfileManager.CurrentInstrument.GetStringCount())
		{
			// Successfully finished the last tuning step
			FinishTutorial(true);
		}
		else
		{
			// Show string button
			if (OnStringButtonShowToggled != null)
			{
				OnStringButtonShowToggled(currentString, true);
			}

			// The index stays within Messages and Voiceovers because their lengths were checked
			// against the string count.
			TuneString(currentString, tutorial.Messages[currentString], tutorial.Voiceovers[currentString]);
		}
	}

	/// <summary>
	/// Adds a tutorial message and plays the voiceover.
	/// </summary>
	private void TuneString (int stringIndex, string message, string voiceoverPath)
	{
		// Play voiceover
		if (!string.IsNullOrEmpty(voiceoverPath))
		{
			AudioEx.Play(voiceoverPath, null, null);
		}

		// Tutorial tunings should always be manual mode tunings
		if (stringIndex == 0 && OnTuning != null)
		{
			// Raised only for the first string, so each run announces a single start.
			OnTuning(true);
		}

		// Show message
		TuningTutorialMenuPage.Instance.AddMessage(message);

		// Set proper states
		TuningsAndInstruments.Instance.autoMode = false;
		// Only the string being taught is left active.
		TuningsAndInstruments.Instance.DisableAllString();
		TuningsAndInstruments.Instance.ActivateString(stringIndex);

		TuningsAndInstruments.Instance.SameNoteAutoOrManualMode(stringIndex);

		TunerHistory.OnTunedString -= HandleTunedString;
		// Removing first keeps at most one subscription, although TuneString runs once per string.
		TunerHistory.OnTunedString += HandleTunedString;
	}

	/// <summary>
	/// Handles when a string was tuned.
	/// </summary>
	/// <param name="stringIndex">The index of the string that was tuned.</param>
	/// <param name="inTune">If set to <c>true</c> the string was in tune or we skipped the tuning.</param>
	private void HandleTunedString (int stringIndex, bool inTune)
	{
		// If incorrect, the user has the option to skip the step so we wouldn't block them from doing that
		if (inTune && stringIndex == currentString)
		{
			// Off until the next string's TuneString, so more reports while waiting do not advance again
			TunerHistory.OnTunedString -= HandleTunedString;
			// Wait for the voiceover to finish before moving on
			if (AudioEx.IsVoiceoverPlaying())
			{
				// Only an in-tune result for the current string advances; the next step waits for
				// the playing voiceover so instructions don't overlap.
				StartCoroutine(WaitForVoiceover(TuneNextString));
			}
			else
			{
				TuneNextString();
			}
		}
	}

	/// <summary>
	/// Waits for the voiceover to finish playing then executes the given action.
	/// </summary>
	private IEnumerator WaitForVoiceover (Action callback)
	{
		// Polled once per frame; Unity stops the coroutine if this object is destroyed.
		while (AudioEx.IsVoiceoverPlaying())
		{
			yield return null;
		}

		// Voiceover finished playing
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Mark onboarding task as completed.
	/// </summary>
	private void CompleteTask ()
	{
		if (OnboardingManager.CurrentTask != null)
		{
			// Does nothing when no onboarding task is current.
			OnboardingManager.CurrentTask.Completion = 1;
		}
	}

	/// <summary>
	/// Gets the proper tuning video URL depending on the player's skill level.
	/// </summary>
	/// <returns>The URL of the video.</returns>
	private string GetTuningVideo ()
	{
		// Null before the download finishes or when no entry matched the instrument.
		if (tutorial == null)
		{
			return null;
		}

		string skillLevelVideo = GetSkillLevelTuningVideo();
		// A null skill-level video falls back to the generic TuningVideo.
		return skillLevelVideo ?? tutorial.TuningVideo;
	}

	/// <summary>
	/// Gets the proper video URL for the current skill level.
	/// </summary>
	/// <returns>The URL of the video.</returns>
	private string GetSkillLevelTuningVideo ()
	{
		switch (skillLevel)
		{
			case SkillLevels.Newbie:
				return tutorial.TuningVideoNewbie;
			case SkillLevels.Beginner:
				return tutorial.TuningVideoBeginner;
			case SkillLevels.Intermediate:
				return tutorial.TuningVideoIntermediate;
			case SkillLevels.Advanced:
				return tutorial.TuningVideoAdvanced;
		}

		// Skill levels outside the four cases use the generic video.
		return tutorial.TuningVideo;
	}
}
