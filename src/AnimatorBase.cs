/*
 * Base for components that draw their own fade from an Interpolator on the same object by
 * implementing Animate(t). Show and Hide forward to the interpolator once Awake has fetched or
 * added it. Before that, they only record in showOnAwake whether Awake should start shown. Update
 * passes the interpolator's T to Animate every frame and deactivates the object once the fade is
 * fully Out.
 */
using UnityEngine;

[RequireComponent(typeof(Interpolator))]
public abstract class AnimatorBase : MonoBehaviour
{
    bool showOnAwake;
    Interpolator interpolator;

    protected AnimatorBase()
    { }

    protected virtual float FadeInDuration { get { return 0.3f; } }
    protected virtual float FadeOutDuration { get { return 0.1f; } }

    /// <summary>
    /// Reports Out until Awake has assigned the interpolator.
    /// </summary>
    public FadeState State { get { return interpolator == null ? FadeState.Out : interpolator.AnimationState; } }

    protected virtual void Awake()
    {
        interpolator = GetComponent<Interpolator>();

        if (interpolator == null)
        {
            interpolator = gameObject.AddComponent<Interpolator>();
        }

        // A Show made before Awake is applied here, and Animate(1f) draws the shown frame at once
        // instead of waiting for Update.
        if (showOnAwake)
        {
            interpolator.Show();
            Animate(1f);
        }
        else
        {
            Animate(0f);
        }

        interpolator.FadeInDuration = FadeInDuration;
        interpolator.FadeOutDuration = FadeOutDuration;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        // Activating first matters because Update deactivates the object at Out, and an inactive
        // object gets no Update to run the fade.
        if (interpolator == null)
        {
            showOnAwake = true;
            return;
        }

        interpolator.Show();
    }

    public void Hide()
    {
        if (interpolator != null)
            interpolator.Hide();

        else
            showOnAwake = false;
    }

    protected virtual void Update()
    {
        Animate(interpolator.T);

        // Deactivating at Out stops further Update calls until Show reactivates the object.
        if(interpolator.AnimationState == FadeState.Out)
        {
            gameObject.SetActive(false);
        }
    }

    protected abstract void Animate(float t);
}
