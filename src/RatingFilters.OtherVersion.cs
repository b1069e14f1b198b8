/*
 * Star-rating filter where choosing N stars selects songs rated N or more. The choice is kept in
 * selectedLevel, with 0 meaning no filter. Initialize restores a saved choice and plays a
 * staggered pop animation. OnLevelSelect handles star clicks. Both refresh the star images and the
 * description text.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


//Script that control the level-stars filter in the song list page
public class RatingFilters : MonoBehaviour
{
    private const float ButtonAddSpeed = 0.05f;
    private const float ButtonAddTweenSpeed = 0.4f;

    [SerializeField]
    private bool animateOnOpen;

    [SerializeField]
    private Color defaultColor;

    [SerializeField]
    private Color preselectionColor;

    [SerializeField]
    private Color selectionColor;

    [SerializeField]
    private Text filterDescription;    

    private int selectedLevel;

    [SerializeField]
    protected RatingFilterButton[] ratingButtons;

    public int SelectedLevel { get { return selectedLevel; } }

    public void Initialize(int? selectedValue)
    {
        // A null value means no rating filter and is stored as 0.
        this.selectedLevel = selectedValue ?? 0;

        StartCoroutine(PopSelectedButtons());

        filterDescription.text = this.GetRatingFilterText();
    }

    public void OnLevelSelect(RatingFilterButton RatingFilterButton)
    {
        // Buttons are numbered from 1 by array position, so the third star selects level 3.
        var selectedLevel = Array.IndexOf(ratingButtons, RatingFilterButton) + 1;
        // Clicking the star that is already selected clears the filter.
        bool deselect = this.selectedLevel == selectedLevel;

        if (deselect)
        {
            this.selectedLevel = 0;
        }
        else
        {
            this.selectedLevel = selectedLevel;
        }

        // On deselect the flag is false, so every star is shown empty.
        this.UpdateSelection(selectedLevel, selectionColor, !deselect);
        filterDescription.text = this.GetRatingFilterText();
    }

    private void UpdateSelection(int selectedValue, Color color, bool isSelected)
    {
        for (int i = 0; i < ratingButtons.Length; i++)
        {
            var ratingButton = ratingButtons[i];
            var numOfStars = i + 1;

            if (isSelected && numOfStars <= selectedValue)
            {
                ratingButton.SetAsSelected(true);
                ratingButton.SetColor(color);
            }
            else
            {
                ratingButton.SetAsSelected(false);
            }
        }
    }

    private string GetRatingFilterText()
    {
        if (SelectedLevel == 0)
        {
            return string.Empty;
        }

        // Level 3 gives "3 stars or more", level 1 gives "1 star or more", and level 5 gives just
        // "5 stars".
        var text = SelectedLevel + " ";
        text += SelectedLevel == 1 ? "star" : "stars";

        if (SelectedLevel < 5)
        {
            text += " or more";
        }

        return text;
    }

    IEnumerator PopSelectedButtons()
    {
        for (int i = 0; i < ratingButtons.Length; i++)
        {
            RatingFilterButton ratingButton = ratingButtons[i];
            ratingButton.gameObject.SetActive(true);
            // Only the stars at or above the selected position pop, with a short wait after each.
            if (this.selectedLevel <= i + 1)
            {
                ratingButton.transform.DOPunchScale(new Vector3(0.2f, 0.2f), ButtonAddTweenSpeed, 10, 1);
                yield return new WaitForSeconds(ButtonAddSpeed);
            }
        }

        // Star colours are applied once every star is active and the animation pass is done.
        this.UpdateSelection(this.selectedLevel, selectionColor, this.selectedLevel > 0);
    }
}
