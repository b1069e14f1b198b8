/*
 * Skill-level page for onboarding. Show creates the page, stores the callback and opens it, and
 * the experience-level voiceover plays 0.75 s later. A toggled choice seeds the player rank and is
 * passed to the callback.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class OnboardingSkillsMenuPage : AnimatedMenuPage<OnboardingSkillsMenuPage>
{
    /// <summary>
    /// Set only by Show. Back reports Unknown through it, which keeps the manager on the skill
    /// step.
    /// </summary>
    System.Action<SkillLevel> callback;


    public static void Show(System.Action<SkillLevel> callback)
    {
        CreateInstance(null);
        Instance.callback = callback;
        Instance.Open();
    }

    public static void Hide()
    {
        if (Instance == null)
        {
            return;
        }
        Instance.Close();
    }

    protected override void Open()
    {
        base.Open();

        DelayedActionExtension.InSecondsAction(this, 0.75f, () =>
        {
            VoiceOverPlayer.Play(VoiceoverType.ExperienceLevel, null, null);
        });
    }

    public void SetSkillLevel(SkillLevelToggle toggle)
    {
        // Toggles also fire when switched off, and those calls are ignored.
        if (toggle.Toggled)
        {
            SkillLevel chosenLevel = toggle.value;

            PlayerRankManager.SetInitialSkillLevel(chosenLevel);

            callback(chosenLevel);
        }
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();
        callback(SkillLevel.Unknown);
    }
}
