/*
 * Fades two hand images, a background and a fade image in or out together, using the background's
 * alpha as the shared fade amount. ShowHands sets each hand's maximum alpha, re-applies the
 * current amount and starts a fade. StartFade enables the component so Update runs and moves the
 * amount each frame. A fade ends at 0 or 1, which disables the component and runs any stored
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BigPianoHands : MonoBehaviour
{
    private float fadeoutSpeed = 0.3f;
    private float leftHandAlphaMax = 1;
    private float rightHandAlphaMax = 1;

    private const float HandAlphaMaxWhenNotActive = 0.2f;

    public RectTransform leftHandRect;
    public RectTransform rightHandRect;
    public Graphic background;
    public Graphic handsFadeOutImage;

    private Graphic leftHandGraphic;
    private Graphic rightHandGraphic;

    private bool showLeftAgain;
    private bool showRightAgain;

    private Action afterFadeCallback;

    void Awake()
    {
        leftHandGraphic = leftHandRect.GetComponent<Graphic>();
        rightHandGraphic = rightHandRect.GetComponent<Graphic>();
        // Starting disabled keeps Update from moving the fade until StartFade enables the
        // component.
        enabled = false;
    }

    public void ShowHands(bool showLeftHand, bool showRightHand, bool dimOtherHand = true)
    {
        showLeftAgain = showLeftHand;
        showRightAgain = showRightHand;

        // A hand that is not shown keeps 0.2 of the shared fade, so it stays dimly visible. For
        // example, at an amount of 0.5 it has alpha 0.1.
        leftHandAlphaMax = showLeftHand ? 1 : HandAlphaMaxWhenNotActive;
        rightHandAlphaMax = showRightHand ? 1 : HandAlphaMaxWhenNotActive;

        bool showAnything = showLeftHand || showRightHand;
        if (dimOtherHand)
        {
            if (showAnything)
            {
                // Re-applying the current amount makes the new hand maxima take effect at once,
                // before the fade starts.
                SetScreenFadeAmount(GetCurrentFadeAmount());
                // At speed 4 the amount rises to 1 in about (1 - current) / 4 seconds, for example
                // 0.25 s from 0.
                StartFade(4);
            }

            // When neither hand is shown, all four objects are deactivated at once, with no fade
            // out.
            ActivateGraphics(showAnything);
        }
    }

    public void ShowHandsAgain()
    {
        // The default dimOtherHand of true applies, so the last hand choice is shown again with a
        // fade.
        ShowHands(showLeftAgain, showRightAgain);
    }

    public void StartFade(float fadeSpeed, Action fadeCallback = null)
    {
        // Each call replaces any pending callback. Passing null drops it.
        this.afterFadeCallback = fadeCallback;
        fadeoutSpeed = fadeSpeed;
        enabled = true;
    }

    void ActivateGraphics(bool showHands)
    {
        leftHandRect.gameObject.SetActive(showHands);
        rightHandRect.gameObject.SetActive(showHands);
        background.gameObject.SetActive(showHands);
        handsFadeOutImage.gameObject.SetActive(showHands);
    }

    private float GetCurrentFadeAmount()
    {
        return background.color.a;
    }

    void Update()
    {
        float lastFadeAmount = GetCurrentFadeAmount();
        // Speed is per second. For example, 0.9 + 0.05 s × 4 = 1.1, which is clamped to 1 and ends
        // the fade. A negative speed fades out.
        float newFadeAmount = lastFadeAmount + Time.smoothDeltaTime * fadeoutSpeed;
        SetScreenFadeAmount(newFadeAmount);

        // The unclamped value drops below 0 only when fading out. That hides the graphics.
        if (newFadeAmount < 0)
        {
            ActivateGraphics(false);
        }

        // A finished fade either way stops Update, before the callback runs.
        bool fadeFinished = newFadeAmount >= 1 || newFadeAmount <= 0;
        if (fadeFinished)
        {
            enabled = false;
        }
        if (afterFadeCallback != null && fadeFinished)
        {
            afterFadeCallback();
        }
    }

    void SetScreenFadeAmount(float screenFadeAmount)
    {
        // Only the applied alpha is clamped. Update checks the unclamped value to detect the end
        // of a fade.
        screenFadeAmount = Mathf.Clamp(screenFadeAmount, 0, 1);
        SmallPianoHands.SetAlpha(leftHandGraphic, screenFadeAmount * leftHandAlphaMax);
        SmallPianoHands.SetAlpha(rightHandGraphic, screenFadeAmount * rightHandAlphaMax);
        SmallPianoHands.SetAlpha(background, screenFadeAmount);
        SmallPianoHands.SetAlpha(handsFadeOutImage, screenFadeAmount);
    }
}
