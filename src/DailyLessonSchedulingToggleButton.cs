using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonSchedulingToggleButton : DailyLessonOptionToggleButton<SchedulingOption>
{
	public Text Name;


	/// <summary>
	/// Initialize the specified model and clickCallback.
	/// </summary>
	/// <param name="model">Model.</param>
	/// <param name="clickCallback">Click callback.</param>
	public override void Initialize(SchedulingOption model, Color accentColor, Action<SchedulingOption> clickCallback = null)
	{
		base.Initialize(model, accentColor, clickCallback);

		// Runs after base setup; model must be non-null or this throws.
		Name.text = model.Name;
	}
}
