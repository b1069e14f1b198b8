/*
 * Shows a star count on a row of star images and can animate it in. A count within the number of
 * images lights that many stars and pops each one in turn. A count above it turns every star gold
 * and plays one combined spin-and-fade animation. The animated flag lets only the first SetStars
 * call animate, and FinishAnimations restores alpha, rotation and scale when the gold animation
 * ends or the view is disabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SongStarView : MonoBehaviour
{
	private const float TargetRotation = 360f;
	public const float TimeBetweenStars = 0.2f;

	private static readonly Color ZeroColor = new Color(0f, 0f, 0f, 0f);
	private static readonly Color GoldColor = new Color(1f, 221f / 255f, 79f / 255f);

	public Image[] Stars;
	public CanvasGroup StarCanvasGroup;

	private bool animated = false;

	public void SetStars(int stars, bool animate = false, float delay = 0)
	{
		// Coroutines cannot start on an inactive object, so an inactive view only sets colours.
		animate &= gameObject.activeInHierarchy;

		// Animate star for all
		if (stars > Stars.Length)
		{
			for (int i = 0; i < Stars.Length; i++)
			{
				Stars[i].color = GoldColor;
			}
			if (!animated && animate)
			{
				StartCoroutine(GoldAnimationCoroutine(delay));
			}
		}
		else
		{
			for (int i = 0; i < Stars.Length; i++)
			{
				if (i < stars)
				{
					Stars[i].color = Theme.Grey7;

					if (!animated && animate)
					{
						// For example, three stars with delay 1.9 pop in at 1.9, 2.1 and 2.3
						// seconds.
						StartCoroutine(ShowStarCoroutine(Stars[i], delay + (i * TimeBetweenStars)));
					}
				}
				else
				{
					Stars[i].color = ZeroColor;
				}
			}
		}

		animated = true;
	}

	private IEnumerator GoldAnimationCoroutine(float delay)
	{
		StarCanvasGroup.alpha = 0.0f;

		yield return new WaitForSeconds(delay);

		SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.Star).Play(1f, false, false);

		float opacity = 0f;
		while (opacity < 1f)
		{
			// Opacity gains twice the frame time, so the fade takes about half a second while the
			// scale goes from 5 to 1 and the stars make one full turn.
			opacity += Time.smoothDeltaTime * 2;
			opacity = Mathf.Clamp(opacity, 0f, 1f);

			float scale = Mathf.Lerp(5.0f, 1f, opacity);
			CanvasGroupHelper.SetAlpha(StarCanvasGroup, opacity);
			StarCanvasGroup.transform.localScale = new Vector3(scale, scale, scale);

			float rotation = Mathf.Lerp(0.0f, TargetRotation, opacity);
			Quaternion targetRotation = Quaternion.Euler(0f, 0f, rotation);
			foreach (Image image in Stars)
			{
				image.transform.rotation = targetRotation;
			}

			yield return null;
		}

		FinishAnimations();
	}

	private IEnumerator ShowStarCoroutine(Image image, float delay)
	{
		image.transform.localScale = Vector3.zero;

		yield return new WaitForSeconds(delay);

		SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.Star).Play(1f, false, false);

		float opacity = 0f;
		while (opacity < 1f)
		{
			// Five times the frame time makes each pop last about 0.2 seconds.
			opacity += Time.smoothDeltaTime * 5;
			opacity = Mathf.Clamp(opacity, 0f, 1f);

			float scale = Mathf.Clamp(opacity, 0f, 1f);
			image.transform.localScale = new Vector3(scale, scale, scale);

			yield return null;
		}
	}

	private void OnDisable()
	{
		// Restores the end state, so a view disabled mid-animation is not left faded, scaled or
		// rotated.
		FinishAnimations();
	}

	private void FinishAnimations()
	{
		CanvasGroupHelper.SetAlpha(StarCanvasGroup, 1f);
		foreach (Image image in Stars)
		{
			image.transform.rotation = Quaternion.identity;
			image.transform.localScale = Vector3.one;
		}
	}
}
