/*
 * Skill-level page that reports the chosen level, or Unknown on back, to a callback supplied by
 * Show.
 */
using System;
using UnityEngine;

public class OnboardingSkillsMenuPage : AnimatedMenuPage<OnboardingSkillsMenuPage>
{
	private Action<SkillLevel> callback;

	public static void Show(Action<SkillLevel> callback)
	{
		MenuPage<OnboardingSkillsMenuPage>.CreateInstance();
		// The callback is set before Open, so it is in place once the page is visible.
		MenuPage<OnboardingSkillsMenuPage>.Instance.callback = callback;
		MenuPage<OnboardingSkillsMenuPage>.Instance.Open();
	}

	public static void Hide()
	{
		if (!(MenuPage<OnboardingSkillsMenuPage>.Instance == null))
		{
			MenuPage<OnboardingSkillsMenuPage>.Instance.Close();
		}
	}

	protected override void Open()
	{
		base.Open();
		// ExperienceLevel is triggered only after DelayedCall with 0.75 calls back.
		MonoBehaviourCoroutineExtensions.DelayedCall(this, 0.75f, delegate
		{
			VoiceOverPlayer.Play(VoiceoverType.ExperienceLevel, null);
		});
	}

	public void SetSkillLevel(SkillLevelToggle skillLevelToggle)
	{
		// Only a toggle turning on reports a level; turning one off is ignored.
		if (skillLevelToggle.Toggled)
		{
			SkillLevel skillLevel = skillLevelToggle.value;
			OnboardingAnalytics.TrackSkillSelected(skillLevel);
			callback(skillLevel);
		}
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		callback(SkillLevel.Unknown);
	}
}
