/*
 * Tints every configured image and text with a weekly challenge's accent color. Images go through
 * ButtonAnimator.ChangeGraphicColor and texts get the color directly. A null challenge is stored
 * and nothing is recolored.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeColoring : MonoBehaviour
{
    public WeeklyChallenge WeeklyChallenge { get; private set; }

    public Image[] Images;

    public Text[] Texts;

    public void Populate(WeeklyChallenge weeklyChallenge)
    {
        WeeklyChallenge = weeklyChallenge;
        if (WeeklyChallenge != null)
        {
            Image[] images = Images;
            foreach (Image image in images)
            {
                ButtonAnimator.ChangeGraphicColor(image, WeeklyChallenge.AccentColor);
            }
            Text[] texts = Texts;
            foreach (Text text in texts)
            {
                text.color = WeeklyChallenge.AccentColor;
            }
        }
    }
}
