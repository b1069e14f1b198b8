using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonStagePathToggleButton : DailyLessonOptionToggleButton<StagePathOption>
{
	public Text Name;


	/// <summary>
	/// Initialize the specified model and clickCallback.
	/// </summary>
	/// <param name="model">Model.</param>
	/// <param name="clickCallback">Click callback.</param>
	public override void Initialize(StagePathOption model, Color accentColor, Action<StagePathOption> clickCallback = null)
	{
		base.Initialize(model, accentColor, clickCallback);

		// Runs after base setup; model must be non-null or this throws.
		Name.text = model.Name;
	}
}
