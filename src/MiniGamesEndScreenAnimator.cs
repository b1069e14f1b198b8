using UnityEngine;

/// <summary>
/// The animated part of a mini-game's end screen: the earned stars light up one after another,
/// or the done mark shows for games without stars; the spotlights sweep when asked.
/// </summary>
public class MiniGamesEndScreenAnimator : MonoBehaviour
{
    private const float StarInterval = 0.3f;

    public GameObject[] Stars;
    public GameObject DoneIcon;
    public Animation SpotlightsAnimation;

    /// <summary>Lights the first `stars` stars (at most as many as there are), one every 0.3 s.</summary>
    public void PlayAnimations(int stars)
    {
        StopAllCoroutines();
        if (DoneIcon != null)
            DoneIcon.SetActive(false);
        if (Stars == null)
            return;
        foreach (GameObject star in Stars)
        {
            if (star != null)
                star.SetActive(false);
        }
        StartCoroutine(LightStars(Mathf.Clamp(stars, 0, Stars.Length)));
    }

    public void PlayShowDone()
    {
        StopAllCoroutines();
        if (DoneIcon != null)
            DoneIcon.SetActive(true);
    }

    public void PlaySpotlightsAnimation()
    {
        if (SpotlightsAnimation != null)
            SpotlightsAnimation.Play();
    }

    private System.Collections.IEnumerator LightStars(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return new WaitForSeconds(StarInterval);
            if (Stars[i] != null)
                Stars[i].SetActive(true);
        }
    }
}
