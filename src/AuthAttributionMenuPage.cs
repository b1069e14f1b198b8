/*
 * Asks the player where they heard of the app, building one selectable button per option at Awake
 * in shuffled order, with "Somewhere else" always last. Selection behaves like a radio group that
 * can be cleared, and the continue button turns green only while something is selected. Skipping
 * and continuing both close the page, which sets Attributed and advances the auth sequence, and
 * then log the choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AuthAttributionMenuPage : SimpleMenuPage<AuthAttributionMenuPage>
{
	private static readonly string[] Options = new string[]
	{
		"TV",
		"Facebook",
		"YouTube",
		"A friend",
		"BririZa",
		"Google Play"
	};

	private static readonly string[] FixedOptions = new string[]
	{
		"Somewhere else"
	};

	public OptionButton OptionButtonPrefab;

	public GameObject OptionRoot;

	public Image ContinueButtonImage;

	private List<OptionButton> options = new List<OptionButton>();

	public static bool Attributed { get; set; }

	protected override void Awake()
	{
		base.Awake();
		AnalyticsManager.LogScreenAttributionOpen();
		IListExtensions.Shuffle<string>(AuthAttributionMenuPage.Options);
		IEnumerable<string> optionLabels = AuthAttributionMenuPage.Options.Union(AuthAttributionMenuPage.FixedOptions);
		foreach (string label in optionLabels)
		{
			OptionButton optionButton = InstantiateExtensions.InstantiateAndPrepare<OptionButton>(this.OptionRoot, this.OptionButtonPrefab, false, null);
			optionButton.Label = label;
			optionButton.OnSelected += this.OnOptionSelected;
			this.options.Add(optionButton);
		}
		this.UpdateContinueButton();
	}

	public void OnSkipPressed()
	{
		this.Close();
		AnalyticsManager.LogAttribution("Skipped");
	}

	private void OnOptionSelected(object sender, EventArgs e)
	{
		OptionButton buttonSelected = (OptionButton)sender;
		// Only a newly selected button clears the others. Deselecting leaves nothing selected,
		// which greys the continue button.
		if (buttonSelected.Selected)
		{
			foreach (OptionButton optionButton in from option in this.options
			where option.Selected
			select option)
			{
				if (optionButton != buttonSelected)
				{
					optionButton.Selected = false;
				}
			}
		}
		this.UpdateContinueButton();
	}

	private void UpdateContinueButton()
	{
		int selectedCount = this.options.Count((OptionButton option) => option.Selected);
		ButtonAnimator.ChangeGraphicColor(this.ContinueButtonImage, (selectedCount != 0) ? Colors.Green : Colors.Grey6);
	}

	public void OnContinuePressed()
	{
		OptionButton optionButton = (from option in this.options
		where option.Selected
		select option).FirstOrDefault<OptionButton>();
		// With nothing selected, Continue does nothing and the page stays open.
		if (optionButton == null)
		{
			return;
		}
		// Close runs before logging, so the next auth screen is already requested when the event
		// is sent.
		this.Close();
		AnalyticsManager.LogAttribution(optionButton.Label);
	}

	protected override void Close()
	{
		base.Close();
		AuthAttributionMenuPage.Attributed = true;
		AuthStartUpMenuPage.ShowNextAuthScreen();
	}
}
