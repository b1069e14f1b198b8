/*
 * Gives a UI button a small scale animation relative to the scale it started with. Hovering tweens
 * it to 1.02 times that scale over 0.2 s, pressing tweens it to 0.98 times over 0.1 s, and
 * releasing or unhovering tweens it back. Initialize captures the starting scale, collider and
 * widget once, and Start, SetActive, OnPress and OnHover all call it, so whichever runs first sets
 * the base. SetActive switches the collider and the widget's alpha together, and OnDisable stops
 * any running tween and snaps it to the base scale.
 */
using UnityEngine;

/// <summary>
/// Unity adds a UIEventTrigger when this component is attached and will not let it be removed while
/// this component is present.
/// </summary>
[RequireComponent(typeof(UIEventTrigger))]
public class PrivarenButtonScale : MonoBehaviour
{
    //==========================================================================================
    // ENUMS
    //==========================================================================================

    public enum ButtonType
    {
        BASIC_BUTTON,
        SMALL_BUTTON,
    }

    /// <summary>
    /// This enables to set different button press/hover scale options/behaviours.
    /// </summary>
    [System.Serializable]
    public class Options
    {
        /// <summary>
        /// When false, the tween keeps its own curve and only its method is set to EaseIn; when
        /// true, animationCurve replaces the tween's curve.
        /// </summary>
        public bool useCustomCurve = false;

        /// <summary>
        /// Both keys have a tangent of 1 across a 0-to-1 span, so the default curve is a straight
        /// line.
        /// </summary>
        public AnimationCurve animationCurve = new AnimationCurve(new Keyframe[]
        {
            new Keyframe(0.0f, 0.0f, 0.0f, 1.0f),
            new Keyframe(1.0f, 1.0f, 1.0f, 0.0f),
        });
    }

    //==========================================================================================
    // PUBLIC
    //==========================================================================================

    public ButtonType type;

    /// <summary>
    /// OnPress and OnHover read these without a null check.
    /// </summary>
    public Options hoverCurve;
    public Options pressedCurve;

    //==========================================================================================
    // PRIVATE
    //==========================================================================================

    private bool initialized = false;
    /// <summary>
    /// This remembers the last hover value so that repeated events with the same value do not
    /// restart the tween.
    /// </summary>
    private bool isHovered = false;
    /// <summary>
    /// A value passed to SetActive before Start is kept here, and Start applies it again.
    /// </summary>
    private bool isActive = true;

    private Vector3 initialScale = Vector3.one;

    /// <summary>
    /// Press and hover targets are relative to initialScale. For example, a button with scale 2
    /// shrinks to 1.96 on press and returns to 2 on release.
    /// </summary>
    private float buttonOnPressScaleFactor = 0.98f;
    /// <summary>
    /// For example, a button with base scale 2 grows to 2.04 on hover.
    /// </summary>
    private float buttonOnHoverScaleFactor = 1.02f;

    /// <summary>
    /// Either reference may be null; SetActive skips whichever is missing.
    /// </summary>
    private BoxCollider boxCollider;
    private UIWidget uiWidget;    

    //==========================================================================================
    // MONO
    //==========================================================================================

    private void Start()
    {
        Initialize();
        SetActive(isActive);
    }

    private void Initialize()
    {
        // Capturing the scale only once keeps a later call from recording a half-tweened scale as
        // the new base.
        if (!initialized) 
        {
            // Get base scale
            initialScale = this.transform.localScale;

            // Get cache references
            boxCollider = GetComponent<BoxCollider>();
            uiWidget = GetComponent<UIWidget>();

            initialized = true;
        }
    }

    /// <summary>
    /// Set the button enabled.
    /// </summary>
    public void SetActive(bool hintsEnabled)
    {
        // Caching the references here lets SetActive work even when it is called before Start.
        Initialize();

        isActive = hintsEnabled;

        // Toggle ui widget collider
        if (boxCollider != null)
        {
            // With the collider off, the button drops out of collider-based hit tests.
            boxCollider.enabled = hintsEnabled;
        }

        // Toggle hint color
        if (uiWidget != null)
        {
            Color color = uiWidget.color;
            // Only the alpha changes: 1 when enabled, 0 when disabled. The widget's other colour
            // channels are kept.
            color.a = hintsEnabled ? 1.0f : 0.0f;
            uiWidget.color = color;
        }
    }

    // If the programmer forgets to toggle elements.
    private void OnDisable()
    {
        // Before Initialize there is no base scale to return to.
        if (initialized)
        {
            TweenScale t = gameObject.GetComponent<TweenScale>();
            if (t != null)
            {
                // Setting the value and then disabling the tween leaves the object at its base
                // scale instead of frozen partway.
                t.value = initialScale;
                t.enabled = false;
            }
        }
    }

    //==========================================================================================
    // PRESS EVENT
    //==========================================================================================

    private void OnPress(bool pressed)
    {
        // This is the component's own enabled flag, so a disabled component ignores events.
        if (enabled)
        {            
            if (!initialized)
            {
                Initialize();
            }

            // With a base of (1,1,1), pressing targets (0.98,0.98,0.98) and releasing targets
            // (1,1,1).
            Vector3 targetScale = pressed ? (initialScale * buttonOnPressScaleFactor) : initialScale;
            TweenScale t = BeginTweenScale(gameObject, 0.10f, targetScale);
            if (pressedCurve.useCustomCurve)
            {
                t.animationCurve = pressedCurve.animationCurve;
            }
            else
            {
                t.method = UITweener.Method.EaseIn;
            }
        }
    }

    //==========================================================================================
    // HOVER EVENT
    //==========================================================================================

    private void OnHover(bool hover)
    {
        if (enabled)
        {
            if (!initialized) {
                Initialize();
            }
            
            // A tween starts only when the hover value actually changes.
            if (hover != isHovered)
            {
                Vector3 targetScale = hover ? (initialScale * buttonOnHoverScaleFactor) : initialScale;
                TweenScale t = BeginTweenScale(gameObject, 0.20f, targetScale);
                if (hoverCurve.useCustomCurve)
                {
                    t.animationCurve = hoverCurve.animationCurve;
                }
                else
                {
                    t.method = UITweener.Method.EaseIn;
                }
            }
            
            isHovered = hover;
        }
    }

    //==========================================================================================
    // UTILITY
    //==========================================================================================

    private TweenScale BeginTweenScale(GameObject gameObject, float duration, Vector3 to)
    {
        // The tween returned here is the one the callers then configure with a curve or method.
        TweenScale tge = TweenScale.Begin(gameObject, duration, to);
        return tge;
    }
}
