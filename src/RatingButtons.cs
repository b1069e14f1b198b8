/*
 * A row of rating buttons bound to one rateable model. Initialize loads the player's stored rating
 * into SelectedRating, then a coroutine pops the buttons in one by one and fills them up to that
 * rating. A click sets SelectedRating to the button's 1-based position and refills the row without
 * animation.
 */
using DG.Tweening;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class RatingButtons : RatingButtons<IRateable> { }

public abstract class RatingButtons<T> : MonoBehaviour where T : class, IRateable
{
	const float ButtonAddSpeed = 0.05f, ButtonAddTweenSpeed = 0.4f;


	[SerializeField] bool animateOnOpen;

	[SerializeField] Color defaultColor;
	[SerializeField] Color preselectionColor;
    [SerializeField] Color selectionColor;

	[SerializeField] RatingButton[] ratingButtons;


	public T Model { get; private set; }
	public IntReactiveProperty SelectedRating { get; private set; }

	public int AverageRating { get; private set; }


	public void OnLevelSelect(RatingButton button)
	{
		// A button's position plus one is its rating, so the third button gives 3; a button not in
		// the array gives 0.
		int i = Array.IndexOf(ratingButtons, button) + 1;

		// SelectedRating is created in Initialize, so clicks must come after it; clicking the
		// current rating again changes nothing.
		if (SelectedRating.Value == i) return;
		
		SelectedRating.Value = i;

		UpdateSelection(SelectedRating.Value, selectionColor, false);
	}

	public void Initialize(T model, Color color)
	{
		selectionColor = color;

		Initialize(model);
	}

    public void Initialize(T model)
    {
        // Passing the same model again is a no-op, so the pop animation does not restart.
        if (Model == model) return;

        Model = model;
		// Rounds halves up, so an average of 3.5 gives 4 and 2.49 gives 2.
		AverageRating = (int) Math.Round(Model.MetaData.AverageRating.Value, 0, MidpointRounding.AwayFromZero);
        SelectedRating = new IntReactiveProperty(RatingRepository.GetRating(model));
		StartCoroutine(PopButtons());
	}

	void UpdateSelection(int rating, Color color, bool animate)
	{
		for (var i = 0; i < ratingButtons.Length; i++)
		{
			var r = ratingButtons[i];
			var ratingValue = i + 1;

            // Rating 3 tints buttons 1 to 3 with the color and resets the others to the default
            // color.
            if (ratingValue <= rating) r.SetColor(color);  
            else r.SetColor(defaultColor);
            
            // Only the button equal to the rating shakes.
            if (animate) r.IsSelected = ratingValue == rating;
        }
    }

    IEnumerator PopButtons()
    {
        for (var i = 0; i < ratingButtons.Length; i++)
		{
			RatingButton button = ratingButtons[i];
			button.gameObject.SetActive(true);

			button.transform.DOPunchScale(new Vector3(0.2f, 0.2f), ButtonAddTweenSpeed, 10, 1);

            yield return new WaitForSeconds(ButtonAddSpeed);
        }

        // A stored rating of 0 means the player has not rated, so every button keeps its plain
        // look.
        if (SelectedRating.Value > 0)
			UpdateSelection(SelectedRating.Value, selectionColor, true);
    }
}
