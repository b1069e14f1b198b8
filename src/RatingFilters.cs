/*
 * Star rating filter in which SelectedLevel is 0 for no filter or the star count taken from the
 * button order. Clicks and highlights fill every star up to a given value. Initialize sets the
 * starting level, shows the buttons one after another with a punch animation, and sets the
 * description text, which then follows each click.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RatingFilters : MonoBehaviour {
	private const float ButtonAddSpeed = 0.05f;
	private const float ButtonAddTweenSpeed = 0.4f;

	[SerializeField] private Color selectionColor;
	[SerializeField] private RatingFilterButton[] ratingButtons;
	[SerializeField] private Text filterDescription;

	private int selectedLevel;

	public int SelectedLevel
	{
		get { return selectedLevel; }
	}
	
    public void Initialize(int? initialSelected) {
		selectedLevel = initialSelected.HasValue ? initialSelected.Value : 0;

		StartCoroutine(PopSelectedButtons());

        filterDescription.text = GetRatingFilterText();
    }

	public void OnLevelSelect(RatingFilterButton clicked) {
		// The level is the button's position plus one. Clicking the already selected star again
		// clears the filter to 0.
		int levelValue = Array.IndexOf(ratingButtons, clicked) + 1;

		var selectionCanceled = selectedLevel == levelValue;

		if (selectionCanceled) {
			selectedLevel = 0;
		} else {
			selectedLevel = levelValue;
		}

		// This fills stars up to the clicked value even when the click cleared the filter, until
		// the next highlight or click redraws them.
		UpdateSelection(levelValue, selectionColor);

        filterDescription.text = GetRatingFilterText();
    }

	public void OnButtonHighlight(int levelValue) {
        // A value of 0 or less redraws the stars from the current selection.
        var highlightValue = levelValue <= 0 ? selectedLevel : levelValue;

		UpdateSelection(highlightValue, selectionColor);
	}
	
	private void UpdateSelection(int selectedValue, Color selectionColor) {
		for (int i = 0; i < ratingButtons.Length; i++) {
			var button = ratingButtons[i];
			var buttonValue = i + 1;

			if (buttonValue <= selectedValue) {
				button.SetColor(selectionColor);
				button.SetAsSelected(true);
			} else {
				button.SetAsSelected(false);
			}
		}
	}

    private string GetRatingFilterText()
    {
        if (SelectedLevel == 0)
        {
            return string.Empty;
        }

        var filterString = SelectedLevel + " ";
        filterString += SelectedLevel == 1 ? "star" : "stars";
        // For example, 3 gives "3 stars or more" and 1 gives "1 star or more", while 5 gives just
        // "5 stars".
        if (SelectedLevel < 5)
        {
            filterString += " or more";
        }
        return filterString;
    }

	private IEnumerator PopSelectedButtons() {
		for (int i = 0; i < ratingButtons.Length; i++) {
			var button = ratingButtons[i];
			button.gameObject.SetActive(true);
			
			// Buttons below the selected level appear with no punch or delay. Each of the rest
			// punches and then waits ButtonAddSpeed seconds.
			if (selectedLevel > i+1) {
				continue;
			}

			button.transform.DOPunchScale(new Vector3(0.2f, 0.2f), ButtonAddTweenSpeed, 10);

			yield return new WaitForSeconds(ButtonAddSpeed);
		}

		// Colors the selection only after every button has been made active.
		UpdateSelection(selectedLevel, selectionColor);
	}
}
