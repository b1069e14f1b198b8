/*
 * Shows a song's star rating on a row of images. SetStars colours earned stars grey and the rest
 * transparent, and a count above the image count turns all of them gold. With animate, only the
 * first call starts a staggered pop-in per star or a single gold spin-and-shrink. FinishAnimations
 * restores full alpha, no rotation and unit scale, and runs when the gold animation ends and on
 * disable.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SongStarView : MonoBehaviour
{
    /// <summary>
    /// One full turn, in degrees, made by the stars during the gold animation.
    /// </summary>
    private const float TargetRotation = 360;

    private static readonly Color ZeroColor = new Color(0, 0, 0, 0);
    private static readonly Color GoldColor = new Color32(255, 221, 79, 255);

    /// <summary>
    /// Stagger between star pop-ins; with a delay of 0.5, the third star (i = 2) starts at 0.5 +
    /// 0.4 = 0.9 seconds.
    /// </summary>
    public const float TimeBetweenStars = 0.2f;

    public Image[] StarImages;
    public CanvasGroup StarCanvasGroup;

    private bool animationStarted = false;

    public void SetStars(int stars, bool animate = false, float animationDelay = 0)
    {
        for (int i = 0; i < StarImages.Length; i++)
        {
            StarImages[i].enabled = true;
        }

        // Coroutines cannot start on an inactive object, so animation is dropped while the view is
        // hidden.
        animate &= gameObject.activeInHierarchy;
        // With 3 images, 4 stars means gold; 2 stars colours two grey and leaves the third
        // transparent.
        bool hasGold = stars > StarImages.Length;
        if (hasGold)
        {
            for (int i = 0; i < StarImages.Length; i++)
            {
                StarImages[i].color = GoldColor;
            }
            if (!animationStarted && animate)
            {
                StartCoroutine(GoldAnimationCoroutine(animationDelay));
            }
        }
        else
        {
            for (int i = 0; i < StarImages.Length; i++)
            {
                if (i < stars)
                {
                    StarImages[i].color = SharedColors.Grey7;

                    if (!animationStarted && animate)
                    {
                        StartCoroutine(ShowStarCoroutine(StarImages[i], animationDelay + i*TimeBetweenStars));
                    }
                }
                else
                {
                    StarImages[i].color = ZeroColor;
                }
            }
        }
        animationStarted = true;
    }

    /// <summary>
    /// Hides the group, waits for the delay, and plays the star sound. Over about half a second it
    /// then raises alpha from 0 to 1, shrinks the scale from 5 to 1 and turns each star from 0 to
    /// 360 degrees.
    /// </summary>
    private IEnumerator GoldAnimationCoroutine(float delay)
    {
		StarCanvasGroup.alpha = 0;
		if (delay > 0)
			yield return new WaitForSeconds(delay);

		SoundEffects.Get(AudioEngine.Instance, SoundEffects.Effect.Star).Play(GM.SoundEffectVolume);

		float t = 0;
		while (t < 1)
        {
            t += Time.smoothDeltaTime * 2;
			t = Mathf.Clamp(t, 0, 1);
			float scale = Mathf.Lerp(5f, 1, t);

			CanvasGroupExtensions.SetAlpha(StarCanvasGroup, t);
			StarCanvasGroup.transform.localScale = new Vector3(scale, scale, scale);

			float rotation = Mathf.Lerp(0, TargetRotation, t);
		    Quaternion rot = Quaternion.Euler(0, 0, rotation);

            foreach (var img in StarImages)
            {
                img.transform.rotation = rot;
            }
            yield return null;
		}
		FinishAnimations();
	}


    /// <summary>
    /// After its delay, plays the star sound and grows one star from zero to full size over about
    /// 0.2 seconds.
    /// </summary>
    private IEnumerator ShowStarCoroutine(Image star, float delay)
    {
        star.transform.localScale = Vector3.zero;
		yield return new WaitForSeconds(delay);

		SoundEffects.Get(AudioEngine.Instance, SoundEffects.Effect.Star).Play(GM.SoundEffectVolume);

		float t = 0;
        while (t < 1)
        {
            t += Time.smoothDeltaTime * 5;
			t = Mathf.Clamp(t, 0, 1);
			float scale = Mathf.Clamp(t, 0, 1);
			star.transform.localScale = new Vector3(scale, scale, scale);
			yield return null;
        }
    }

    /// <summary>
    /// Forces the final look so an interrupted animation doesn't leave stars hidden, scaled or
    /// rotated.
    /// </summary>
    void OnDisable()
    {
        FinishAnimations();
    }

    private void FinishAnimations()
    {
		CanvasGroupExtensions.SetAlpha(StarCanvasGroup, 1);

		foreach (var star in StarImages)
		{
			star.transform.rotation = Quaternion.identity;
			star.transform.localScale = Vector3.one;
		}
    }
}
