/*
 * Applies a weekly challenge's background color to a solid image and a gradient image, then hides
 * the banner and loads it asynchronously. A null challenge is stored but changes nothing visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeBackground : MonoBehaviour
{
    public WeeklyChallenge WeeklyChallenge { get; private set; }

    public Image BackgroundColorImage;

    public Image GradientImage;

    public RawImage BannerImage;

    public void Populate(WeeklyChallenge weeklyChallenge)
    {
        WeeklyChallenge = weeklyChallenge;
        if (WeeklyChallenge != null)
        {
            base.gameObject.SetActive(true);
            BackgroundColorImage.color = WeeklyChallenge.BackgroundColor;
            GradientImage.color = WeeklyChallenge.BackgroundColor;
            BannerImage.gameObject.SetActive(false);
            WeeklyChallenge.LoadBannerImage(delegate(Texture2D image)
            {
                // The load callback can arrive after this component is destroyed. Unity's
                // overloaded null check then skips touching the banner.
                if (!((UnityEngine.Object)(object)this == null))
                {
                    BannerImage.gameObject.SetActive(true);
                    BannerImage.texture = image;
                }
            });
        }
    }
}
