/*
 * Paints a challenge's background color onto the solid and gradient images and shows its tall
 * banner once downloaded; a null challenge hides the whole object instead.
 */
using UnityEngine.UI;


public class ChallengeBackground : UnityEngine.MonoBehaviour
{
    public WeeklyChallenge WeeklyChallenge { get; private set; }
    public UnityEngine.UI.Image BackgroundColorImage;
    public UnityEngine.UI.Image GradientImage;
    public UnityEngine.UI.RawImage BannerImage;

    public void Populate(WeeklyChallenge weeklyChallenge)
    {
        WeeklyChallenge = weeklyChallenge;
        if (WeeklyChallenge == null)
        {
            this.gameObject.SetActive(false);
            return;
        }

        this.gameObject.SetActive(true);
        BackgroundColorImage.color = WeeklyChallenge.BackgroundColor;
        GradientImage.color = WeeklyChallenge.BackgroundColor;
        BannerImage.gameObject.SetActive(false);
        
        WeeklyChallenge.DownloadBannerTall((banner) =>
        {
            // Unity's overloaded equality makes a destroyed component equal null, so a late
            // download callback does nothing.
            if (this == null)
            {
                return;
            }

            BannerImage.gameObject.SetActive(true);
            BannerImage.texture = banner;
        });
    }
}
