using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A Button is intended to serve as a UI component for user's
/// domain-level choice, not for layout purposes.
/// </summary>
public class DLChoiceButton : DLChoiceButton<SchedulingOption>
{
	public Text Label;
	
	public override void Initialize(SchedulingOption model, Color accentColor, Action<SchedulingOption> callback = null)
	{
		// Initialize
		base.Initialize(model, accentColor, callback);

		// Set the label with the model name.
		this.Label.text = model.Name;
	}
}
/// <summary>
/// The static current control is per closed type, so DLChoice and DLExtent buttons each keep their
/// own.
/// </summary>
public abstract class DLChoiceButton<T> : MonoBehaviour where T : SchedulingOption
{
	/// <summary>
	/// To ensure that only a single control is toggled on at a time.
	/// </summary>
	protected static DLChoiceButton<T> CurrentToggledControl { get; set; }

	public Image BorderImage;
	
	public T Model;
	
	private Action<T> clickCallback;
	
	private Color accentColor;
	private bool toggledOn;
	
	private bool ToggledOn
	{
		get
		{
			return this.toggledOn;
		}
		set
		{
			// Setting either value makes this the current control.
			this.BorderImage.color = value ? this.accentColor : Theme.Grey5;
			this.toggledOn = value;
			
			if (CurrentToggledControl != null && CurrentToggledControl != this)
			{
				// Inside the previous control's setter it is still current, so it does not
				// recurse. It then sets itself as current, which is why the next line must come
				// after.
				CurrentToggledControl.ToggledOn = false;
			}
			
			CurrentToggledControl = this;
		}
	}
	
	/// <summary>
	/// Every-time Initialize() is called it toggles off current toggled button.
	/// If buttons are used as a normal button without need of toggling, we can Initialize() multipe times.
	/// </summary>
	public virtual void Initialize(T model, Color accentColor, Action<T> callback = null)
	{
		this.Model = model;
		this.clickCallback = callback;
		
		this.accentColor = accentColor;
		// This untoggles any other button of this type. The next line then leaves no button
		// current.
		this.ToggledOn = false;
		
		CurrentToggledControl = null;
	}
	
	/// <summary>
	/// To be called by Unity when the user clicks.
	/// </summary>
	public virtual void OnClicked()
	{
		// First, run our local click logic.
		this.Focus();
		
		// Then tell our controller about it.
		if (this.clickCallback != null)
		{
			// The callback runs after the toggle, so it sees the new selection.
			this.clickCallback(this.Model);
		}
	}
	
	/// <summary>
	/// Toggles this item on, toggling off the previously toggled control.
	/// </summary>
	public virtual void Focus()
	{
		// Focusing a control that is already on changes nothing.
		if (!this.ToggledOn)
		{
			this.ToggledOn = true;
		}
	}
}
