/*
 * Shows a model's average rating as text with one decimal and keeps it current. Initialize shows
 * the present value at once, then each later change swaps the text behind a fade animation.
 */
using System;
using UniRx;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RatingDisplay : RatingDisplay<IRateable> { }

public abstract class RatingDisplay<T> : MonoBehaviour where T : class, IRateable
{
	const float TextTweenDelay = 0.4f,
				TextTweenSpeed = 0.2f;

    [SerializeField] Text ratingText;

    public void Initialize(T model)
    {
        // Skip(1) drops the value the property sends on subscribe, since the direct Refresh call
        // below shows it; AddTo ends the subscription with this component.
        model.MetaData.AverageRating.Skip(1).Subscribe(rating =>
        {
            Refresh(rating, true);
        }).AddTo(this);

        Refresh(model.MetaData.AverageRating.Value, false);
    }

    void Refresh(float averageRating, bool animate)
    {
        // Averages below 1 blank the text and hide it.
        if (averageRating < 1) ratingText.text = string.Empty;
        else
        {
            // A value of 4.26 shows as "4.3".
            string rating = Math.Round(averageRating, 1).ToString("n1");

            if (animate) BlinkRatingText(rating);
            else ratingText.text = rating;
        }

        ratingText.gameObject.SetActive(averageRating >= 1);
    }

    void BlinkRatingText(string text)
	{
		var color = ratingText.color;

		// Waits 0.4 s, fades to half-transparent white over 0.2 s, swaps the text at once, then
		// returns to the color it had before over 0.2 s.
		Sequence textTween = DOTween.Sequence();
		textTween.AppendInterval(TextTweenDelay);
		textTween.Append(ratingText.DOColor(new Color(1, 1, 1, 0.5f), TextTweenSpeed));
		textTween.Append(ratingText.DOText(text, 0f));
		textTween.Append(ratingText.DOColor(color, TextTweenSpeed));
	}
}
