/*
 * Shows an overlay with the skill name and a level display that follows an evaluation calculator
 * built for each showing. ShowInstance disposes any previous calculator, then picks a pass-through
 * one for onboarding V2 or an onboarding calculator capped at the max level otherwise. It
 * subscribes to LevelChanged and calls the handler once so the display matches the calculator's
 * starting level. Close unsubscribes and disposes the calculator, so it relies on a prior
 * ShowInstance.
 */
using Evaluation;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OnboardingScoreOverlay : AnimatedMenuPage<OnboardingScoreOverlay>
{
    public LevelDisplayController LevelController;

    public Text SkillText;

    public IEvaluationCalculator EvaluationCalculator { get; private set; }

    public static void Show(string skill, int maxLevel)
    {
        CreateInstance();
        Instance.ShowInstance(skill, maxLevel);
    }
    
    private void ShowInstance(string skill, int maxLevel)
    {
        SkillText.text = skill.ToUpper() + " SKILLS";

        // MaxLevel is set before the calculator is built because the non-V2 calculator is
        // constructed from it.
        LevelController.MaxLevel = maxLevel;
        LevelController.Reset(0, reset: true);
        if(EvaluationCalculator != null)
        {
            EvaluationCalculator.Dispose();
        }
        if (HomeContext.IsOnboardingV2())
        {
            EvaluationCalculator = new PassThroughCalculator();
        }
        else
        {
            EvaluationCalculator = new OnboardingEvaluationCalculator(LevelController.MaxLevel);
        }
        EvaluationCalculator.LevelChanged += EvaluationCalculator_LevelChanged;
        EvaluationCalculator_LevelChanged(this, EventArgs.Empty);

        Open();
    }

    public static void Hide()
    {
        if(Instance == null)
        {
            return;
        }

        Instance.Close();
    }

    protected override void Close()
    {
        base.Close();
        EvaluationCalculator.LevelChanged -= EvaluationCalculator_LevelChanged;
        EvaluationCalculator.Dispose();
    }

    private void EvaluationCalculator_LevelChanged(object sender, EventArgs e)
    {
        LevelController.Reset(EvaluationCalculator.Level, reset: false);
    }
}
