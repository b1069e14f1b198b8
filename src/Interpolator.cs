/*
 * Moves a value T between 0 and 1 over FadeInDuration or FadeOutDuration seconds and tracks a
 * four-way FadeState. Show and Hide only set the state to Appearing or Disappearing. Update then
 * steps T each frame, and it sets In or Out once T reaches a bound. Every real state change raises
 * AnimationStateChanged, which the page and animator classes use to finish transitions.
 */
using System;
using UnityEngine;

public class Interpolator : MonoBehaviour
{
    FadeState animationState;

    #region Public Fields

    public float FadeInDuration { get; set; }
    public float FadeOutDuration { get; set; }

    public FadeState AnimationState
    {
        get { return animationState; }
        set
        {
            // Assigning the current state again raises no event, so Update can set In or Out every
            // frame at a bound without repeating notifications.
            if (animationState != value)
            {
                animationState = value;

                if (AnimationStateChanged != null)
                    AnimationStateChanged(this, EventArgs.Empty);
            }
        }
    }

    public float T { get; private set; }

    #endregion

    public event EventHandler AnimationStateChanged;

    public void Show()
    {
        if (AnimationState == FadeState.In)
            return;

        AnimationState = FadeState.Appearing;
    }

    public void Hide()
    {
        if (AnimationState == FadeState.Out)
            return;

        // An inactive object gets no Update, so the fade could never advance; the state jumps
        // straight to Out with T at 0.
        if (gameObject.activeInHierarchy)
            AnimationState = FadeState.Disappearing;
        else
        {
            AnimationState = FadeState.Out;
            T = 0;
        }
    }

    void Update()
    {
        switch (AnimationState)
        {
            case FadeState.Appearing:
                // A zero or negative duration jumps T straight to the bound instead of dividing by
                // it.
                if (FadeInDuration <= 0f)
                    T = 1f;
                else
                    T += Time.smoothDeltaTime / FadeInDuration;

                break;
            case FadeState.Disappearing:
                if (FadeOutDuration <= 0f)
                    T = 0f;
                else
                    T -= Time.smoothDeltaTime / FadeOutDuration;

                break;
        }

        // The state is set before T is clamped, so handlers of the event can read T slightly past
        // the bound, such as 1.04.
        if (T >= 1)
        {
            AnimationState = FadeState.In;
            T = 1f;
        }
        else if (T <= 0)
        {
            AnimationState = FadeState.Out;
            T = 0f;
        }
    }
}
