/*
 * Records the lead and rhythm levels reached in onboarding and marks onboarding complete for the
 * current instrument. Once a syllabus is loaded, it waits for the welcome-back screen to hide,
 * starts the mission that holds the higher level and saves the profile. The two static fields
 * carry the levels from OnboardingSucceeded to the coroutine, which may run frames later.
 */
using System.Collections;
using System.Collections.Generic;

public static class OnboardingCompletion
{
	/// <summary>
	/// Shared by every call: a second OnboardingSucceeded before the coroutine reads these fields
	/// replaces the first pair.
	/// </summary>
	private static int achievedLeadLevel;

	private static int achievedRhythmLevel;

	public static void OnboardingSucceeded(int leadLevel, int rhythmLevel)
	{
		achievedLeadLevel = leadLevel;
		achievedRhythmLevel = rhythmLevel;
		// Completion is marked immediately, and again when a late syllabus load finishes.
		SingletonBehaviour<ProfileManager>.Instance.SetOnboardingCompletedForCurrentInstrument();
		if (SyllabusState.CurrentSyllabus != null)
		{
			OnActiveSyllabusLoaded(true);
			return;
		}
		// Removing the handler first keeps repeated calls from subscribing twice. A failed load
		// leaves the handler attached for the next load.
		SyllabusManager.OnSyllabusLoadFinished -= OnActiveSyllabusLoaded;
		SyllabusManager.OnSyllabusLoadFinished += OnActiveSyllabusLoaded;
	}

	private static void OnActiveSyllabusLoaded(bool syllabusLoaded)
	{
		if (syllabusLoaded)
		{
			SyllabusManager.OnSyllabusLoadFinished -= OnActiveSyllabusLoaded;
			SingletonBehaviour<ProfileManager>.Instance.SetOnboardingCompletedForCurrentInstrument();
			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(StartMissionAfterWelcomeBackScreenHasHidden());
		}
	}

	private static IEnumerator StartMissionAfterWelcomeBackScreenHasHidden()
	{
		while (WelcomeBackScreen.Visible)
		{
			// Each pass waits one frame.
			yield return null;
		}
		Syllabus syllabus = SyllabusState.CurrentSyllabus;
		// A tie goes to the lead mission: lead 3 and rhythm 3 start the mission holding lead level
		// 3.
		Mission levelToStartFrom = syllabus.GetMissionContainingLevelWithKeyValuePair(achievedLeadLevel, "Lead");
		Mission levelToStartFrom2 = syllabus.GetMissionContainingLevelWithKeyValuePair(achievedRhythmLevel, "Rhythm");
		((achievedLeadLevel >= achievedRhythmLevel) ? levelToStartFrom : levelToStartFrom2).TriggerOnboardingMissionStart(false, true, null);
		SingletonBehaviour<ProfileManager>.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
		SingletonBehaviour<ProfileManager>.Instance.NotifyProfileChanges();
	}
}
