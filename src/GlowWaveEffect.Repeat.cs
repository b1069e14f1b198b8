/*
 * Draws a single glow ring that expands from the given position and fades out, then reports
 * completion through a callback so the owner can reuse it. Initialize activates the object and
 * starts the animation. Stop cancels it and hides the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable 649

public class GlowWaveEffect : MonoBehaviour
{
    private const float AnimationSpeed = 2f;
    private const float ColorFadeRate = 0.5f;

    private Action<GlowWaveEffect> disposeCallback;

    public Image GlowImage;

    private RectTransform rectTransform;

    public RectTransform RectTransform
    {
        get
        {
            // Looks up the RectTransform on first access and caches it for later calls.
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }
            return rectTransform;
        }
    }

    private readonly Vector3 growScale = new Vector3(10f, 10f);

    public void Initialize(Action<GlowWaveEffect> onDispose, Vector3 position, Color color)
    {
        gameObject.SetActive(true);

        RectTransform.position = position;
        disposeCallback = onDispose;

        // The alpha of this color is ignored, because the animation replaces it every frame.
        GlowImage.color = color;

        StartCoroutine(WaveAnimationCoroutine());
    }

    public void Stop()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    private IEnumerator WaveAnimationCoroutine()
    {
        var t = 0f;
        var color = GlowImage.color;

        while (t < 1)
        {
            // At speed 2 the wave lasts about 0.5 s; alpha falls from 0.5 to 0 (0.25 at t = 0.5)
            // while scale grows from 1 to 10.
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            color.a = (1 - t) * ColorFadeRate;
            GlowImage.color = color;
            RectTransform.localScale = Vector3.Lerp(Vector3.one, growScale, t);

            yield return null;
        }

        RectTransform.localScale = growScale;
        // The object stays active at full size; hiding or reusing it is left to the callback.
        if (disposeCallback != null)
        {
            disposeCallback(this);
        }
    }
}
