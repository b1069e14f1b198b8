/*
 * Gives a menu page a fade lifecycle: Open starts an Interpolator fading in, Close fades it out,
 * and the page instance is destroyed once the fade reaches Out. Interpolator state changes are
 * re-raised as the page's own AnimationStateChanged, with the page as sender. This happens before
 * the destroy or the OpenFinished call, so subscribers still see a live page.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Interpolator))]
public abstract class InterpolatedMenuPage<U> : MenuPage<U> where U : InterpolatedMenuPage<U> {
    public virtual float FadeInDuration {
        get {
            return 0.3f;
        }
    }

    public virtual float FadeOutDuration {
        get {
            return 0.1f;
        }
    }

    public FadeState AnimationState {
        get {
            return this.interpolator.AnimationState;
        }
    }

    protected float T {
        get {
            return this.interpolator.T;
        }
    }

    public static bool Visible {
        get {
            // True only while an instance exists and is appearing or fully in; a page that is
            // fading out already counts as not visible.
            return MenuPage<U>.Instance != null && (MenuPage<U>.Instance.AnimationState == FadeState.In || MenuPage<U>.Instance.AnimationState == FadeState.Appearing);
        }
    }

    public event EventHandler AnimationStateChanged;

    private Interpolator interpolator;

    protected override void Awake() {
        base.Awake();
        this.interpolator = base.GetComponent<Interpolator>();
        if (this.interpolator == null) {
            this.interpolator = base.gameObject.AddComponent<Interpolator>();
        }
        this.interpolator.FadeInDuration = this.FadeInDuration;
        this.interpolator.FadeOutDuration = this.FadeOutDuration;
        this.interpolator.AnimationStateChanged += this.Interpolator_AnimationStateChanged;
    }

    private void Interpolator_AnimationStateChanged(object sender, EventArgs e) {
        if (this.AnimationStateChanged != null) {
            this.AnimationStateChanged(this, e);
        }
        if (this.AnimationState == FadeState.Out) {
            MenuPage<U>.DestroyInstance();
        } else if (this.AnimationState == FadeState.In) {
            this.OpenFinished();
        }
    }

    protected override void Open() {
        base.Open();
        this.interpolator.Show();
    }

    protected override void Close() {
        base.Close();
        // When nothing has faded in, Hide would neither change the state nor raise the event that
        // triggers destruction, so the instance is destroyed at once.
        if (this.AnimationState == FadeState.Out) {
            MenuPage<U>.DestroyInstance();
        } else {
            this.interpolator.Hide();
        }
    }
}
