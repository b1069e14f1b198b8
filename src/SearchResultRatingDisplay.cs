using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SearchResultRatingDisplay : RatingDisplay
{
    [SerializeField]
    List<Image> starImages;

    protected override void Refresh(float rating, bool isAnonymous)
    {
        ActivateStars(rating);
    }

    private void ActivateStars(float rating)
    {
        // Rating 3.7 becomes 3.5, giving fills 1, 1, 1, 0.5, 0 on five stars. RoundToInt rounds
        // halves to even, so 1.25 becomes 1.0.
        for (int i = 0; i < starImages.Count; i++)
        {
            // Round to half decimal. Ex. 1.64f => 1.5f
            float roundedValue = Mathf.RoundToInt(rating * 2f) / 2f;
            // Calculate fill on rating star so that "1.5 rating" will become "1.0 fully filled, 0.5 partially filled, 0.0 empty".
            starImages[i].fillAmount = Mathf.Clamp(roundedValue - i, 0f, 1f);
        }
    }
}
