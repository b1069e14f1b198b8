/*
 * Slides a content panel up into place while fading it in, driven by the progress T of its own
 * Interpolator. Awake records the panel's anchored position as the resting point and starts the
 * panel 30 units lower. Show and Hide only steer the interpolator, and Update maps T onto alpha
 * and position each frame.
 */
using UnityEngine;

[RequireComponent(typeof(Interpolator))]
public class ContentAnimator : MonoBehaviour {
    public CanvasGroup Content;

    public FadeState AnimationState {
        get {
            return this.interpolator.AnimationState;
        }
    }

    public float FadeInDuration {
        get {
            return this.interpolator.FadeInDuration;
        }
        set {
            this.interpolator.FadeInDuration = value;
        }
    }

    public float FadeOutDuration {
        get {
            return this.interpolator.FadeOutDuration;
        }
        set {
            this.interpolator.FadeOutDuration = value;
        }
    }

    private Interpolator interpolator;

    private RectTransform contentRectTransform;

    private Vector2 inPosition;

    private Vector2 outPosition;

    private Vector2 outTangent = new Vector2(0f, 30f);

    private void Awake() {
        this.interpolator = base.GetComponent<Interpolator>();
        if (this.interpolator == null) {
            this.interpolator = base.gameObject.AddComponent<Interpolator>();
        }
        this.contentRectTransform = this.Content.transform as RectTransform;
        this.inPosition = this.contentRectTransform.anchoredPosition;
        this.outPosition = new Vector2(this.inPosition.x, this.inPosition.y - 30f);
        this.contentRectTransform.anchoredPosition = this.outPosition;
    }

    public void Show() {
        this.interpolator.Show();
    }

    public void Hide() {
        this.interpolator.Hide();
        // An inactive object gets no Update calls, and the interpolator has already jumped to T 0,
        // so one manual Update applies the hidden alpha and lowered position.
        if (!base.gameObject.activeSelf) {
            this.Update();
        }
    }

    protected virtual void Update() {
        CanvasGroupHelper.SetAlpha(this.Content, this.interpolator.T * 2f);
        // A Hermite curve from the lowered position, with an upward tangent of 30, to the resting
        // one with zero tangent, so at T 1 the panel sits exactly where it started. Alpha as T*2
        // is full from T 0.5.
        this.contentRectTransform.anchoredPosition = Drasaren.DSPUtilities.Interpolation.Hermite(this.outPosition, this.outTangent, this.inPosition, Vector2.zero, this.interpolator.T);
    }
}
