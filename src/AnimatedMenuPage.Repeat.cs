/*
 * Fades a menu page's background, content and button groups in step with the page's open/close
 * progress T. Awake hides all three groups and gives the content group a ContentAnimator. Open and
 * Close hand the page's fade durations to that animator and start its slide-and-fade, and Update
 * scales T into the background and button alpha. On each animation state change the groups are
 * switched on, or switched off once the state is Out.
 */
using System;
using UnityEngine;

public class AnimatedMenuPage<T> : InterpolatedMenuPage<T> where T : AnimatedMenuPage<T> {
    /// <summary>Closes the open page; does nothing when there is no instance.</summary>
    public static void Hide()
    {
        if (Instance == null)
            return;
        Instance.Close();
    }

    public CanvasGroup Background;

    public CanvasGroup Content;

    public CanvasGroup Buttons;

    protected ContentAnimator ContentAnimator {
        get;
        private set;
    }

    protected override void Awake() {
        base.Awake();
        if (this.Background != null) {
            this.Background.alpha = 0f;
            this.Background.gameObject.SetActive(false);
        }
        if (this.Content != null) {
            this.Content.alpha = 0f;
            this.Content.gameObject.SetActive(false);
            this.ContentAnimator = this.Content.GetComponent<ContentAnimator>();
            if (this.ContentAnimator == null) {
                // Unity defers Awake for a component added to an inactive object. Content is
                // assigned before the object is reactivated because that Awake reads Content to
                // record the resting position.
                this.ContentAnimator = this.Content.gameObject.AddComponent<ContentAnimator>();
                this.ContentAnimator.Content = this.Content;
                this.Content.gameObject.SetActive(true);
            }
        }
        if (this.Buttons != null) {
            this.Buttons.alpha = 0f;
            this.Buttons.gameObject.SetActive(false);
        }
        base.AnimationStateChanged += new EventHandler(this.InterpolatedMenuPage_AnimationStateChanged);
    }

    private void InterpolatedMenuPage_AnimationStateChanged(object sender, EventArgs e) {
        bool flag = this.AnimationState != FadeState.Out;
        if (this.Background != null) {
            this.Background.gameObject.SetActive(flag);
        }
        if (this.Content != null) {
            this.Content.gameObject.SetActive(flag);
        }
        if (this.Buttons != null) {
            this.Buttons.gameObject.SetActive(flag);
        }
        // The content object was just deactivated, so the animator's Hide jumps straight to Out
        // with T 0 instead of waiting for frames that will not run.
        if (this.AnimationState == FadeState.Out && this.ContentAnimator != null) {
            this.ContentAnimator.Hide();
        }
    }

    protected override void Open() {
        base.Open();
        if (this.ContentAnimator != null) {
            this.ContentAnimator.FadeInDuration = this.FadeInDuration;
            this.ContentAnimator.Show();
        }
    }

    protected override void Close() {
        base.Close();
        if (this.ContentAnimator != null) {
            this.ContentAnimator.FadeOutDuration = this.FadeOutDuration;
            this.ContentAnimator.Hide();
        }
    }

    protected virtual void Update() {
        if (this.Background != null) {
            // With the factor 5 the background reaches alpha 1 once T is 0.2; with the factor 2
            // the buttons reach it at T 0.5.
            CanvasGroupHelper.SetAlpha(this.Background, this.T * 5f);
        }
        if (this.Buttons != null) {
            CanvasGroupHelper.SetAlpha(this.Buttons, this.T * 2f);
        }
    }
}
