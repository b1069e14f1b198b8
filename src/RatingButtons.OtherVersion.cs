/*
 * Drives a row of star buttons for rating a rateable model. Initialize stores the model, rounds
 * its average and loads the user's saved rating. It then starts a coroutine that reveals the
 * buttons one by one and afterwards colors and animates the saved rating. Clicks and highlights
 * recolor the buttons up to a rating through UpdateSelection. SelectedRating is created in
 * Initialize, so those handlers need Initialize to have run first.
 */
using System;
using System.Collections;
using DG.Tweening;
using UniRx;
using UnityEngine;

public abstract class RatingButtons<T> : MonoBehaviour where T : class, IRateable
{
	private const float ButtonAddSpeed = 0.05f;

	private const float ButtonAddTweenSpeed = 0.4f;

	[SerializeField]
	private Color defaultColor;

	[SerializeField]
	private Color selectionColor;

	[SerializeField]
	private RatingButton[] ratingButtons;

	public T Model { get; private set; }

	public IntReactiveProperty SelectedRating { get; private set; }

	public int AverageRating { get; private set; }

	public void OnLevelSelect(RatingButton button)
	{
		// The button's position sets the value, so the third button gives 3; a button not in the
		// array gives IndexOf -1, hence 0.
		int ratingValue = Array.IndexOf<RatingButton>(this.ratingButtons, button) + 1;

		if (this.SelectedRating.Value == ratingValue)
		{
			return;
		}
		this.SelectedRating.Value = ratingValue;
		this.UpdateSelection(this.SelectedRating.Value, this.selectionColor, false);
	}

	public void OnButtonHighlight(int rating)
	{
		// Zero or less restores the stored selection's coloring; a positive value previews that
		// many stars.
		if (rating <= 0)
		{
			this.UpdateSelection(this.SelectedRating.Value, this.selectionColor, false);
		}
		else
		{
			this.UpdateSelection(rating, this.selectionColor, false);
		}
	}

	public void Initialize(T model, Color color, bool loadUserRating = true)
	{
		this.selectionColor = color;
		this.Initialize(model, loadUserRating);
	}

	public void Initialize(T model, bool loadUserRating = true)
	{
		// Re-initializing with the same model is ignored, so the reveal coroutine does not
		// restart.
		if (this.Model == model)
		{
			return;
		}
		this.Model = model;
		// Rounds half away from zero: 3.5 gives 4, 3.49 gives 3.
		this.AverageRating = (int)Math.Round((double)this.Model.MetaData.AverageRating.Value, 0, MidpointRounding.AwayFromZero);
		this.SelectedRating = new IntReactiveProperty((!loadUserRating) ? 0 : RatingRepository.GetRating(this.Model));
		base.StartCoroutine(this.PopButtons());
	}

	private void UpdateSelection(int rating, Color color, bool animateSelection)
	{
		for (int i = 0; i < this.ratingButtons.Length; i++)
		{
			RatingButton button = this.ratingButtons[i];
			int rating_value = i + 1;

			// Buttons up to the rating take the given color: rating 3 colors the first three, and
			// the rest get the default.
			if (rating_value <= rating)
			{
				button.SetColor(color);
			}
			else
			{
				button.SetColor(this.defaultColor);
			}
			if (animateSelection)
			{
				button.IsSelected = (rating_value == rating);
			}
		}
	}

	private IEnumerator PopButtons()
	{
		for (int i = 0; i < this.ratingButtons.Length; i++)
		{
			RatingButton button = this.ratingButtons[i];
			button.gameObject.SetActive(true);
			button.transform.DOPunchScale(new Vector3(0.2f, 0.2f), 0.4f, 10, 1f);
			yield return new WaitForSeconds(0.05f);
		}
		// With no saved rating (0), the buttons keep their existing colors and nothing punches.
		if (this.SelectedRating.Value > 0)
		{
			this.UpdateSelection(this.SelectedRating.Value, this.selectionColor, true);
		}
		yield break;
	}
}
