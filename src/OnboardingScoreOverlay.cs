/*
 * Overlay page showing a skill name and a level display driven by an ExerciseLevelManager. Awake
 * creates the manager, subscribes to LevelChanged and pushes the current level once so the display
 * starts in sync. OnDestroy unsubscribes and disposes the manager. Show sets both the display's
 * MaxLevel and the manager's ExerciseLevel to the given level, then resets the display to 0 before
 * opening.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class OnboardingScoreOverlay : AnimatedMenuPage<OnboardingScoreOverlay>
{
	public LevelDisplayController LevelController;
	public Text SkillText;

	public ExerciseLevelManager EvaluationCalculator
	{
		get;
		private set;
	}

	public static void Show(string skill, int level)
	{
		CreateInstance();
		Instance.ShowInstance(skill, level);
	}

	private void ShowInstance(string skill, int level)
	{
		SkillText.text = skill.ToUpper() + " SKILLS";
		LevelController.MaxLevel = level;
		EvaluationCalculator.ExerciseLevel = level;
		LevelController.Reset(0f);
		Open();
	}

	public static void Hide()
	{
		if (Instance == null)
		{
			return;
		}
		Instance.Close();
	}

	protected override void Awake()
	{
		base.Awake();
		EvaluationCalculator = new ExerciseLevelManager();
		EvaluationCalculator.LevelChanged += new EventHandler(EvaluationCalculator_LevelChanged);
		EvaluationCalculator_LevelChanged(this, EventArgs.Empty);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		EvaluationCalculator.LevelChanged -= new EventHandler(EvaluationCalculator_LevelChanged);
		EvaluationCalculator.Dispose();
	}

	private void EvaluationCalculator_LevelChanged(object sender, EventArgs args)
	{
		LevelController.Level = EvaluationCalculator.Level;
	}
}
