/*
 * Shows a left and a right hand graphic over a background and fades all four graphics together by
 * alpha. The background's alpha is the shared fade level: SetScreenFadeAmount writes it, with each
 * hand scaled by its own ceiling, and Update reads it back, adds smoothDeltaTime times the fade
 * speed and writes it again. ShowHands chooses which hands are at full strength and, when
 * activating with at least one hand visible, starts a fade-in at speed 4 from the current level.
 * StartFade with a negative speed fades out, and the component stays disabled from Awake until
 * StartFade enables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BigPianoHands : MonoBehaviour
{
    private const float HandAlphaMaxWhenNotActive = 0.2f;

    public CanvasGroup Viewport;

    public RectTransform leftHandRect;

    public RectTransform rightHandRect;

    public Graphic background;

    public Graphic handsFadeOutImage;

    private Graphic leftHandGraphic;

    private Graphic rightHandGraphic;

    private float fadeoutSpeed = 0.3f;

    private bool showLeftAgain;

    private bool showRightAgain;

    private float _leftHandAlphaMax = 1f;

    private float _rightHandAlphaMax = 1f;

    private void Awake()
    {
        this.leftHandGraphic = this.leftHandRect.GetComponent<Graphic>();
        this.rightHandGraphic = this.rightHandRect.GetComponent<Graphic>();
        base.enabled = false;
    }

    private void OnEnable()
    {
        this.Viewport.blocksRaycasts = true;
    }

    private void OnDisable()
    {
        this.Viewport.blocksRaycasts = false;
    }

    public void ShowHands(bool showLeft, bool showRight, bool activate = true)
    {
        this.showLeftAgain = showLeft;
        this.showRightAgain = showRight;
        // A hand that is not shown keeps a 0.2 ceiling, so at full fade it stays faintly visible
        // instead of vanishing.
        this._leftHandAlphaMax = (showLeft ? 1f : 0.2f);
        this._rightHandAlphaMax = (showRight ? 1f : 0.2f);
        bool flag = showLeft || showRight;
        if (activate)
        {
            if (flag)
            {
                // Re-applies the current level with the new ceilings so a hand just switched off
                // dims at once, before the fade advances.
                this.SetScreenFadeAmount(this.GetCurrentFadeAmount());
                this.StartFade(4f);
            }
            this.ActivateGraphics(flag);
        }
    }

    public void ShowHandsAgain()
    {
        this.ShowHands(this.showLeftAgain, this.showRightAgain, true);
    }

    public void StartFade(float speed)
    {
        this.fadeoutSpeed = speed;
        base.enabled = true;
    }

    private void ActivateGraphics(bool active)
    {
        this.leftHandRect.gameObject.SetActive(active);
        this.rightHandRect.gameObject.SetActive(active);
        this.background.gameObject.SetActive(active);
        this.handsFadeOutImage.gameObject.SetActive(active);
    }

    private float GetCurrentFadeAmount()
    {
        return this.background.color.a;
    }

    private void Update()
    {
        float currentFadeAmount = this.GetCurrentFadeAmount();
        // Not clamped here: level 0.5, smoothDeltaTime 0.02 and speed 4 give 0.58; once at 1, a
        // positive speed keeps the level at 1 and the component stays enabled.
        float num = currentFadeAmount + Time.smoothDeltaTime * this.fadeoutSpeed;
        this.SetScreenFadeAmount(num);
        // Only a negative speed can take the level below zero; then the graphics are hidden and
        // updates stop.
        if (num < 0f)
        {
            this.ActivateGraphics(false);
            base.enabled = false;
        }
    }

    private void SetScreenFadeAmount(float amount)
    {
        amount = Mathf.Clamp(amount, 0f, 1f);
        SmallPianoHands.SetAlpha(this.leftHandGraphic, amount * this._leftHandAlphaMax);
        SmallPianoHands.SetAlpha(this.rightHandGraphic, amount * this._rightHandAlphaMax);
        SmallPianoHands.SetAlpha(this.background, amount);
        SmallPianoHands.SetAlpha(this.handsFadeOutImage, amount);
    }
}
