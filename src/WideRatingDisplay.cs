/*
 * Extends RatingDisplay by filling a row of star images to the rating rounded to the nearest half.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WideRatingDisplay : RatingDisplay
{
    [SerializeField] private List<Image> starImages;

    protected override void Refresh(float rating, bool readOnly)
    {
        base.Refresh(rating, readOnly);

        this.ActivateStars(rating);
    }

    private void ActivateStars(float rating)
    {
        for (int i = 0; i < starImages.Count; i++)
		{
		    // Example: 3.3 doubles to 6.6, rounds to 7 and halves to 3.5. Stars 0 to 2 are full,
		    // star 3 is half filled and star 4 is clamped to empty.
		    float roundedRating = Mathf.RoundToInt(rating *  2.0f) / 2.0f ;
            starImages[i].fillAmount = Mathf.Clamp(roundedRating - i, 0.0f, 1.0f);
		}
    }
}
