/*
 * Onboarding menu page that asks which piano notation to use and passes the confirmed choice to
 * the callback given to Show. A back press reports Unknown instead.
 */
using System;
using UnityEngine;

public class PianoNotationMenuPage : AnimatedMenuPage<PianoNotationMenuPage>
{
	private Action<OnboardingState.NotationOption> callback;

	/// <summary>
	/// Must run before any button handler, because the handlers call the callback stored here.
	/// </summary>
	public static void Show(Action<OnboardingState.NotationOption> onSelected)
	{
		MenuPage<PianoNotationMenuPage>.CreateInstance();
		MenuPage<PianoNotationMenuPage>.Instance.ShowInstance(onSelected);
	}

	private void ShowInstance(Action<OnboardingState.NotationOption> onSelected)
	{
		this.Open();
		this.callback = onSelected;
	}

	public static void Hide()
	{
		bool flag = MenuPage<PianoNotationMenuPage>.Instance == null;
		if (!flag)
		{
			MenuPage<PianoNotationMenuPage>.Instance.Close();
		}
	}

	public void OnStandardNotationSelected()
	{
		this.OnButtonPressed(OnboardingState.NotationOption.StandardNotation);
	}

	public void OnPrivarenNotationSelected()
	{
		this.OnButtonPressed(OnboardingState.NotationOption.PrivarenNotation);
	}

	public void OnNoInstrumentSelected()
	{
		// The tracking call runs before confirmation, so it happens even if the choice is not
		// confirmed.
		RHXOAGe.TrackOnNoInstrumentSelected("Piano notation");
		this.OnButtonPressed(OnboardingState.NotationOption.NoInstrument);
	}

	/// <summary>
	/// The choice is reported only when the fTNRKGe.DPTAAWf delegate receives true; a false result
	/// reports nothing.
	/// </summary>
	private void OnButtonPressed(OnboardingState.NotationOption notation)
	{
		fTNRKGe.DPTAAWf(delegate (bool confirmed)
		{
			bool flag = !confirmed;
			if (!flag)
			{
				this.callback(notation);
			}
		});
	}

	public override void OnBackPressed()
	{
		base.OnBackPressed();
		// Base back handling runs first, and then the caller receives Unknown.
		this.callback(OnboardingState.NotationOption.Unknown);
	}
}
