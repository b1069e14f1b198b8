/*
 * Builds a single-choice survey of where the user heard about the app out of OptionButton
 * instances, then tracks either the chosen answer or a skip. Each button's selection change runs
 * OnOptionSelected, which clears any other selection and recolors the continue button. Closing the
 * page marks the question answered and passes control to the next auth screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class AuthAttributionMenuPage : SimpleMenuPage<AuthAttributionMenuPage>
{
	public static bool Attributed { get; set; }

	/// <summary>
	/// Shuffled in place in each Awake; because the array is static, the last shuffled order
	/// carries over into later instances.
	/// </summary>
	private static string[] Options = new string[] { "TV", "Facebook", "YouTube", "A friend", "Google Play" };
	private static string[] FixedOptions = new string[] { "Somewhere else" };

	private List<OptionButton> options = new List<OptionButton>();

	public OptionButton OptionButtonPrefab;
	public GameObject OptionRoot;
	public Image ContinueButtonImage;

	protected override void Awake()
	{
		base.Awake();

		Hook.TrackAttributionScreen();

		ArrayHelpers.Shuffle(Options);

		// Union puts FixedOptions after the shuffled list and drops duplicates, so "Somewhere
		// else" always comes last.
		foreach (var optionName in Options.Union(FixedOptions))
		{
			var optionButton = OptionRoot.InstantiateAndPrepare<OptionButton>(OptionButtonPrefab);
			optionButton.Label = optionName;
			optionButton.OnSelected += OnOptionSelected;

			options.Add(optionButton);
		}

		UpdateContinueButton();
	}

	public void OnSkipPressed()
	{
		Close();
		Hook.TrackAttribution("Skipped");
	}

	private void OnOptionSelected(object sender, System.EventArgs e)
	{
		var optionSelected = sender as OptionButton;

		if (optionSelected.Selected)
		{
			var selectedOptions = options.Where(aOption => aOption.Selected);

			foreach (var option in selectedOptions)
			{
				if (option != optionSelected)
				{
					option.Selected = false;
				}
			}
		}

		UpdateContinueButton();
	}

	private void UpdateContinueButton()
	{
		var selectedCount = options.Count(aOption => aOption.Selected);
		ButtonAnimator.ChangeGraphicColor(ContinueButtonImage, selectedCount == 0 ? ColorScheme.Grey6 : ColorScheme.Green);
	}

	public void OnContinuePressed()
	{
		var selectedOption = options.FirstOrDefault(aOption => aOption.Selected);
		if (selectedOption == null)
		{
			return;
		}

		Close();
		Hook.TrackAttribution(selectedOption.Label);
	}

	protected override void Close()
	{
		base.Close();

		// Set before ShowNextAuthScreen, which checks this flag; set after it, the chain would
		// reopen this page.
		AuthAttributionMenuPage.Attributed = true;

		AuthStartUpMenuPage.ShowNextAuthScreen();
	}
}
