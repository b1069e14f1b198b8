/*
 * Scales a button toward fixed multiples of its starting scale while it is hovered or pressed,
 * using TweenScale. Initialize records the starting scale once and is called by Start, SetActive
 * and both event handlers, so targets are always taken from the original size and never from a
 * scale that is mid-tween. SetActive turns the BoxCollider on or off and sets the widget alpha to
 * 1 or 0. OnDisable returns the button to its recorded scale and stops any running tween, so a
 * re-enabled button does not resume a half-finished animation.
 */
using UnityEngine;

[RequireComponent(typeof(UIEventTrigger))]
public class PrivarenButtonScale : MonoBehaviour
{
    public enum eButtonScalingType { BASIC_BUTTON, SMALL_BUTTON };

    [System.Serializable]
    public class CurveData
    {
        public bool useCustomCurve = false;
        /// <summary>
        /// The default curve rises from 0 to 1 and is used only when useCustomCurve is true;
        /// otherwise the tween's EaseIn method applies.
        /// </summary>
        public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    }

    public eButtonScalingType type = eButtonScalingType.BASIC_BUTTON;
    public CurveData hoverCurve, pressedCurve;

    /// <summary>
    /// Holds transform.localScale as first seen; all targets derive from it, so a button at (1,1,1)
    /// hovers at (1.02,1.02,1.02) and presses at (0.98,0.98,0.98).
    /// </summary>
    Vector3 initialScale = Vector3.one;
    bool initialized = false;
    /// <summary>
    /// Holds the last hover state so that repeated hover-over events do not restart the tween.
    /// </summary>
    bool isHovered = false;

    bool isActive = true;
    BoxCollider boxCollider;
    UIWidget uiWidget;

    /// <summary>
    /// Press and hover targets are multiples of initialScale; a button at scale 2 goes to 1.96 when
    /// pressed.
    /// </summary>
    float buttonOnPressScaleFactor = 0.98f;
    float buttonOnHoverScaleFactor = 1.02f;

    void Start()
    {
        Initialize();
        SetActive(isActive);
    }

    void Initialize()
    {
        // The guard makes repeat calls harmless, since SetActive may run before Start and both
        // call this.
        if (!initialized)
        {
            initialScale = transform.localScale;

            boxCollider = GetComponent<BoxCollider>();
            uiWidget = GetComponent<UIWidget>();

            initialized = true;
        }
    }

    public void SetActive(bool isActive)
    {
        Initialize();

        this.isActive = isActive;

        if (boxCollider != null)
            boxCollider.enabled = isActive;
        
        if (uiWidget != null)
        {
            var color = uiWidget.color;
            // Hides the button through alpha instead of deactivating it, so the object and this
            // component stay active.
            color.a = isActive ? 1.0f : 0.0f;
            uiWidget.color = color;
        }
    }

    void OnDisable()
    {
        if (initialized)
        {
            TweenScale tween = gameObject.GetComponent<TweenScale>();
            if (tween != null)
            {
                // Setting the tween's value puts the button back at its recorded scale before the
                // tween is stopped.
                tween.value = initialScale;
                tween.enabled = false;
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (enabled)
        {
            if (!initialized)
                Initialize();

            //press or release
            TweenScale tween = BeginTweenScale(gameObject, 0.1f, (isPressed) ? initialScale * buttonOnPressScaleFactor : initialScale);
            // A press lasts 0.1 s; a release goes back to initialScale rather than to the hover
            // scale, so a button released under the pointer stays at base size until the hover
            // state changes again.
            if (pressedCurve.useCustomCurve)
            {
                tween.animationCurve = pressedCurve.animationCurve;
            }
            else  //default tween
            {
                tween.method = UITweener.Method.EaseIn;
            }
        }
    }

    void OnHover(bool isHoverOver)
    {
        if (enabled)
        {
            if (!initialized)
                Initialize();

            // Only a change of hover state starts a 0.2 s tween; the state is stored whether or
            // not a tween started.
            if (isHoverOver != isHovered)
            {
                TweenScale tween = BeginTweenScale(gameObject, 0.2f, (isHoverOver) ? initialScale * buttonOnHoverScaleFactor : initialScale);
                if (hoverCurve.useCustomCurve)
                {
                    tween.animationCurve = hoverCurve.animationCurve;
                }
                else  //default tween
                {
                    tween.method = UITweener.Method.EaseIn;
                }
            }

            isHovered = isHoverOver;
        }
    }

    TweenScale BeginTweenScale(GameObject gameObject, float duration, Vector3 to)
    {
        var tween = TweenScale.Begin(gameObject, duration, to);

        return tween;
    }
}
