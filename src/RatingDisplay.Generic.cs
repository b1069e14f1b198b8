/*
 * Shows a model's average rating as text with one decimal and hides it when the average is below
 * 1. Initialize draws the current value at once and subscribes to later changes, each of which
 * fades the text, swaps it and fades back.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public abstract class RatingDisplay<T> : MonoBehaviour where T : class, IRateable
{
	private const float TextTweenDelay = 0.4f;

	private const float TextTweenSpeed = 0.2f;

	[SerializeField]
	private Text ratingText;

	public void Initialize(T model)
	{
		// Skip(1) drops the value delivered on subscribe, which the direct Refresh below already
		// shows; AddTo ends the subscription with this object.
		model.MetaData.AverageRating.Skip(1).Subscribe(delegate(float rating)
		{
			this.Refresh(rating, true);
		}).AddTo(this);
		this.Refresh(model.MetaData.AverageRating.Value, false);
	}

	protected virtual void Refresh(float rating, bool animate)
	{
		if (rating < 1f)
		{
			this.ratingText.text = string.Empty;
		}
		else
		{
			string text = Math.Round((double)rating, 1).ToString("n1");
			if (animate)
			{
				this.BlinkRatingText(text);
			}
			else
			{
				this.ratingText.text = text;
			}
		}
		this.ratingText.gameObject.SetActive(rating >= 1f);
	}

	private void BlinkRatingText(string text)
	{
		Color currentColor = this.ratingText.color;
		DG.Tweening.Sequence sequence = DOTween.Sequence();
		sequence.AppendInterval(0.4f);
		sequence.Append(this.ratingText.DOColor(new Color(1f, 1f, 1f, 0.5f), 0.2f));
		sequence.Append(this.ratingText.DOText(text, 0f, true, ScrambleMode.None, null));
		sequence.Append(this.ratingText.DOColor(currentColor, 0.2f));
	}
}
