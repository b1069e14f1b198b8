using System;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonOptionToggleButton<T> : MonoBehaviour
	where T : SchedulingOption
{
	public Image BorderImage;

	public T Model;


	/// <summary>
	/// Shared by all buttons of the same T, so only one per type shows as selected.
	/// </summary>
	protected static DailyLessonOptionToggleButton<T> CurrentToggledControl { get; set; }


	private Action<T> clickCallback;
	private Color accentColor;
	private bool toggledOn;


	private bool ToggledOn
	{
		get { return toggledOn; }
		set
		{
			BorderImage.color = value ? accentColor : Theme.Grey5;
			toggledOn = value;

			// Any change, even to false, unselects the previous button and makes this one current.
			if (CurrentToggledControl != null && CurrentToggledControl != this)
			{
				CurrentToggledControl.ToggledOn = false;
			}

			CurrentToggledControl = this;
		}
	}


	/// <summary>
	/// Initialize the specified model and clickCallback.
	/// </summary>
	/// <param name="model">Model.</param>
	/// <param name="clickCallback">Click callback.</param>
	public virtual void Initialize(T model, Color accentColor, Action<T> clickCallback = null)
	{
		Model = model;
		this.clickCallback = clickCallback;
		this.accentColor = accentColor;
		ToggledOn = false;

		// Reset when first initialized
		CurrentToggledControl = null;
	}

	/// <summary>
	/// Common behavior when the button is clicked.
	/// </summary>
	public virtual void OnClicked()
	{
		Focus();

		if (clickCallback != null)
		{
			clickCallback(Model);
		}
	}
		
	/// <summary>
	/// Sets the border (etc) to appear selected.
	/// </summary>
	public virtual void Focus()
	{
		// Skips reselecting an already selected button, leaving its border and the current pointer
		// untouched.
		if (!ToggledOn)
		{
			ToggledOn = true;
		}
	}

}
