/*
 * Choice button for a lesson length that shows the option's minutes and name, and dims itself
 * behind a lock overlay when the option is premium but the current subscription is not active. The
 * overlay's active state serves as the lock flag: a locked click calls shopManager.HGMGQKB instead
 * of selecting, while an unlocked click selects and tracks an analytics event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// A Button is intended to serve as a UI component for user's
/// domain-level choice, not for layout purposes.
/// </summary>
[RequireComponent(typeof(Image))]
public class DLExtentToggleButton : DLChoiceButton<DLExtent>
{
	public Text Length;
	public Text Name;
	public GameObject LockedRoot;

	private fWQaNPB shopManager;

	[Inject]
	public void InjectDependencies(fWQaNPB shopManager)
	{
		this.shopManager = shopManager;
	}

	public override void Initialize (DLExtent model, Color accentColor, Action<DLExtent> callback = null)
	{
		base.Initialize (model, accentColor, callback);
		Length.text = string.Format ("{0} minutes", model.Value);
		Name.text = model.Name;
		CheckIfLocked ();
	}

	private void OnEnable ()
	{
		// The lock is rechecked on enable so it follows subscription changes made while the button
		// was hidden.
		this.CheckIfLocked ();
	}

	private void CheckIfLocked()
	{
		this.Lock (this.Model != null && this.Model.Premium && !ProfileManager.Instance.Current.Subscription.IsPremiumActive ());
	}

	private void Lock (bool isLocked)
	{
		this.LockedRoot.SetActive (isLocked);
		ColorExtensions.SetAlpha(this.Length, isLocked ? 0.5f : 1.0f);
		ColorExtensions.SetAlpha(this.Name, isLocked ? 0.5f : 1.0f);
	}

	public override void OnClicked()
	{
		if (this.LockedRoot.activeSelf)
		{
			this.shopManager.HGMGQKB();
		}
		else
		{
			base.OnClicked ();
			Analytics.TrackEvent ("Daily Lesson Length " + this.Model.Value, new Dictionary<string, object> { { "Source", "Daily Lesson Time Selection" } }, true, true);
		}
	}
}
