/*
 * Moves a 0-to-1 progress value T each frame toward fully in or fully out, and reports each change
 * of its FadeState through AnimationStateChanged.
 */
using System;
using UnityEngine;

public class Interpolator : MonoBehaviour {
    private FadeState animationState;

    public event EventHandler AnimationStateChanged;

    public float FadeInDuration {
        get;
        set;
    }

    public float FadeOutDuration {
        get;
        set;
    }

    public FadeState AnimationState {
        get {
            return this.animationState;
        }
        set {
            // The event fires only on a real change, so repeated Show calls while already
            // appearing raise nothing.
            if (this.animationState != value) {
                this.animationState = value;
                if (this.AnimationStateChanged != null) {
                    this.AnimationStateChanged(this, EventArgs.Empty);
                }
            }
        }
    }

    public float T {
        get;
        private set;
    }

    public void Show() {
        if (this.AnimationState == FadeState.In) {
            return;
        }
        this.AnimationState = FadeState.Appearing;
    }

    public void Hide() {
        if (this.AnimationState == FadeState.Out) {
            return;
        }
        // An object inactive in the hierarchy gets no Update, so a fade-out would never finish;
        // the state jumps to Out and T to 0 at once.
        if (base.gameObject.activeInHierarchy) {
            this.AnimationState = FadeState.Disappearing;
        } else {
            this.AnimationState = FadeState.Out;
            this.T = 0f;
        }
    }

    private void Update() {
        switch (this.AnimationState) {
        case FadeState.Appearing:
            // With FadeInDuration 0.3 and a 1/60 s frame, each frame adds about 0.056, so T
            // reaches 1 in about 18 frames.
            this.T += Time.smoothDeltaTime / this.FadeInDuration;
            break;
        case FadeState.Disappearing:
            this.T -= Time.smoothDeltaTime / this.FadeOutDuration;
            break;
        }
        if (this.T > 1f) {
            this.AnimationState = FadeState.In;
            this.T = 1f;
        } else if (this.T < 0f) {
            this.AnimationState = FadeState.Out;
            this.T = 0f;
        }
    }
}
