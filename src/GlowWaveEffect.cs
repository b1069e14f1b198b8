/*
 * Plays a one-shot glow ring: Initialize activates the object at a position with a colour and
 * starts a wave that grows while fading, then passes itself to the dispose callback. Stop cuts the
 * wave short and hides the object without calling back.
 */
using System;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GlowWaveEffect : MonoBehaviour
{
    #region Variables
    /// <summary>
    /// t rises by smoothDeltaTime times this, so one wave lasts about half a second.
    /// </summary>
    private const float AnimationSpeed = 2.0f;
    /// <summary>
    /// Starting alpha of the wave; the alpha of the colour passed to Initialize is replaced.
    /// </summary>
    private const float ColorFadeRate = 0.5f;

    public Image GlowImage;

    private Action<GlowWaveEffect> disposeCallback;

    private RectTransform rectTransform;
    private readonly Vector3 growScale = new Vector3(10, 10);

    #endregion

    #region Properties

    public RectTransform RectTransform
    {
        get
        {
            if (this.rectTransform == null)
            {
                this.rectTransform = GetComponent<RectTransform>();
            }

            return this.rectTransform;
        }
    }
    #endregion

    #region Lifecycle
    public void Initialize(Action<GlowWaveEffect> callback, Vector3 position, Color color)
    {
        gameObject.SetActive(true);
        RectTransform.position = position;
        this.disposeCallback = callback;

        this.GlowImage.color = color;

        StartCoroutine(WaveAnimationCoroutine());
    }

    public void Stop()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }
    #endregion

    #region Coroutines

    private IEnumerator WaveAnimationCoroutine()
    {
        var t = 0f;
        var color = GlowImage.color;
        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime * AnimationSpeed;
            t = Mathf.Clamp(t, 0f, 1f);

            // Alpha falls linearly from 0.5 to 0 as the scale grows from 1 to 10.
            color.a = (1 - t) * ColorFadeRate;
            this.GlowImage.color = color;

            RectTransform.localScale = Vector3.Lerp(Vector3.one, growScale, t);

            yield return null;
        }

        RectTransform.localScale = growScale;

        // The callback may be null; finishing the wave leaves the object active, and only Stop
        // deactivates it.
        if (this.disposeCallback != null) this.disposeCallback(this);
    }
    #endregion
}
