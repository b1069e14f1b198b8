/*
 * Adds fade timing to a menu page by driving an Interpolator on the same object. Open and Close
 * ask the interpolator to show or hide. Its state changes are passed on through
 * AnimationStateChanged and then finish the menu transition: OpenFinished on In, CloseFinished on
 * Out. Because Animated is set, the base MenuPage leaves that completion to these callbacks.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Interpolator))]
public abstract class InterpolatedMenuPage<U> : MenuPage<U> where U : InterpolatedMenuPage<U>
{
    public event EventHandler AnimationStateChanged;
    Interpolator interpolator;

    protected InterpolatedMenuPage()
        : base()
    { }


    public virtual float FadeInDuration { get { return 0.3f; } }
    public virtual float FadeOutDuration { get { return 0.1f; } }

    /// <summary>
    /// Reading this before Awake has assigned the interpolator throws, because the getter does not
    /// check for null.
    /// </summary>
    public FadeState AnimationState { get { return interpolator.AnimationState; } }

    protected float T { get { return interpolator.T; } }

    protected override void Awake()
    {
        base.Awake();
        interpolator = GetComponent<Interpolator>();

        if (interpolator == null)
        {
            interpolator = gameObject.AddComponent<Interpolator>();
        }

        interpolator.FadeInDuration = FadeInDuration;
        interpolator.FadeOutDuration = FadeOutDuration;

        interpolator.AnimationStateChanged += Interpolator_AnimationStateChanged;
    }

    private void Interpolator_AnimationStateChanged(object sender, EventArgs e)
    {
        if (AnimationStateChanged != null)
            AnimationStateChanged(this, e);

        if (AnimationState == FadeState.Out)
            CloseFinished();
        else if (AnimationState == FadeState.In)
            OpenFinished();
    }

    protected override void Open()
    {
        // This must be set before base.Open, or MenuPage.Open would call OpenFinished immediately
        // instead of waiting for the fade.
        Animated = true;

        base.Open();

        // Interpolator.Show returns without raising an event when already In, so the finish step
        // must be called here directly.
        if (AnimationState == FadeState.In)
            OpenFinished();

        else
            interpolator.Show();
    }

    protected override void Close()
    {
        base.Close();

        // Interpolator.Hide likewise raises no event when already Out, so the page finishes
        // closing directly.
        if (AnimationState == FadeState.Out)
            CloseFinished();
        else
            interpolator.Hide();
    }
}
