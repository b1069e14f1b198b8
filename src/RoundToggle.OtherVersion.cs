/*
 * A round UI toggle that flips on pointer down and animates from its current look to target
 * colours and RectTransform offsets. In radio mode it clears sibling toggles, and it can grow its
 * circle once a toggle-on transition ends. Fade helpers drive an Animator and CanvasGroup to swap
 * the label text. The shared inTransition flag acts as a lock: every routine waits for it to clear
 * before starting. Fade-out sets the flag and leaves it set until the fade-in routine clears it,
 * so those two are meant to run as a pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Refresh, Expand and Reset switch this ButtonAnimator on and off, so that it only acts while the
/// toggle is untoggled and not expanded.
/// </summary>
[RequireComponent(typeof(ButtonAnimator))]
public class RoundToggle<T> : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    #region Public

    public T value;

    public Graphic circle;
    public Color toggledColor;

    public Graphic textLabel;
    public Color toggledTextColor;

    public Graphic outerShadow;
    public Graphic innerShadow;

    /// <summary>
    /// When toggled, the inner shadow rect grows by this many units on each side; zero or less
    /// leaves its offsets at rest and keeps it hidden.
    /// </summary>
    public float borderThickness = 4.0f;
    /// <summary>
    /// Transition progress per second; at 10 a refresh takes about 0.1 s, and expansion runs at a
    /// quarter of this rate.
    /// </summary>
    public float transitionSpeed = 10.0f;

    public bool expandOnClick;
    public Vector3 expandedScale = new Vector3(12.0f, 12.0f, 1.0f);

    /// <summary>
    /// Radio toggles clear every other RoundToggle&lt;T&gt; under the same parent when turned on,
    /// and a click can't turn them off.
    /// </summary>
    public bool radioButton;
    /// <summary>
    /// Makes the toggle momentary: pointer down turns it on and pointer up turns it off again.
    /// </summary>
    public bool normalButton;
    public bool ResetOnDisable;

    /// <summary>
    /// Filled by Initialize from the parent's whole subtree, inactive objects included, so it also
    /// contains this toggle.
    /// </summary>
    private RoundToggle<T>[] radioButtons;

    public bool Toggled
    {
        get { return toggled; }
        // The field is set before Initialize and the radio loop so that sibling setters and
        // Refresh see the new state. Clearing a sibling re-enters its setter with false, which
        // skips the loop, so the recursion stops there.
        set
        {
            toggled = value;
            if (!this.initialized)
            {
                this.Initialize();
            }
            if (this.toggled && this.radioButton)
            {
                for (int i = 0; i < radioButtons.Length; i++)
                {
                    if (radioButtons[i] != this)
                    {
                        radioButtons[i].Toggled = false;
                    }
                }
            }
            this.Refresh();
        }
    }

    /// <summary>
    /// Set only at the end of ExpandRoutine and cleared by Reset; while it is true, clicks are
    /// ignored.
    /// </summary>
    public bool Expanded { get; private set; }

    #endregion

    #region Unity Lifecycle

    private void Awake()
    {
        // The Toggled setter may already have initialized the toggle if it ran before Awake.
        if (!this.initialized)
        {
            this.Initialize();
        }
    }

    /// <summary>
    /// A toggle being deactivated with ResetOnDisable is cleared; because the object is inactive,
    /// Refresh applies the untoggled look at once instead of animating.
    /// </summary>
    void OnDisable()
    {
        // Coroutines stop when the object is deactivated, so no transition is running any more.
        this.inTransition = false;
        if(this.ResetOnDisable)
        {
            Toggled = false;
        }
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Initial values record the rest state once; Refresh writes the targets, and the routines read
    /// them every frame.
    /// </summary>
    private Color initialCircleColor;
    private Color initialTextColor;

    private Color targetCircleColor;
    private Color targetTextColor;

    private Vector2 initialOffsetMin;
    private Vector2 initialOffsetMax;

    private Vector2 initialCircleOffsetMax;

    private Vector2 targetOffsetMin;
    private Vector2 targetOffsetMax;

    private Vector2 targetCircleOffsetMax;

    private bool initialized;
    private bool toggled;

    private bool inTransition;

    private ButtonAnimator scaler;
    private CanvasGroup canvasGroup;
    private Animator animator;

    /// <summary>
    /// Needs circle, textLabel and both shadows assigned and a parent transform. Enabling only the
    /// outer shadow matches the untoggled look.
    /// </summary>
    private void Initialize()
    {
        this.initialCircleColor = this.circle.color;
        this.initialTextColor = this.textLabel.color;

        this.initialOffsetMin = this.innerShadow.rectTransform.offsetMin;
        this.initialOffsetMax = this.innerShadow.rectTransform.offsetMax;
        this.initialCircleOffsetMax = this.circle.rectTransform.offsetMax;

        this.targetOffsetMax = this.initialOffsetMax;
        this.targetOffsetMin = this.initialOffsetMin;
        this.targetCircleOffsetMax = this.initialCircleOffsetMax;

        this.innerShadow.enabled = false;
        this.outerShadow.enabled = true;

        this.scaler = this.GetComponent<ButtonAnimator>();
        this.canvasGroup = this.GetComponent<CanvasGroup>();
        this.animator = this.GetComponent<Animator>();

        if (this.animator != null)
        {
            // The Animator stays off until a fade needs it, so it does not drive the visuals in
            // the meantime.
            animator.enabled = false;
        }

        this.radioButtons = transform.parent.GetComponentsInChildren<RoundToggle<T>>(true);

        this.initialized = true;
    }

    #endregion

    #region IPointerDownHandler

    public void OnPointerDown(PointerEventData eventData)
    {
        // Clicks during any transition or while expanded are dropped, not queued.
        if (this.inTransition || this.Expanded)
        {
            return;
        }

        if (this.Toggled && this.radioButton)
        {
            return;
        }

        this.Toggled = !this.Toggled;
    }

    #endregion

    #region IPointerUpHandler

    public void OnPointerUp(PointerEventData eventData)
    {
        // The release can arrive while the toggle-on animation is still running; the toggle-off
        // routine then waits on inTransition.
        if (this.normalButton)
        {
            if (Toggled)
            {
                Toggled = false;
            }
        }
    }
    
    #endregion
    #region Scale

    /// <summary>
    /// Computes targets for the current state, then animates them when the object is active or
    /// applies them at once when it is not.
    /// </summary>
    void Refresh()
    {
        if (this.Toggled)
        {
            this.targetCircleColor = this.toggledColor;
            this.targetTextColor = this.toggledTextColor;

            if(this.borderThickness > 0f)
            {
                // Example: resting offsetMax (0,0) and offsetMin (0,0) with thickness 4 give (4,4)
                // and (-4,-4), so the rect grows 4 units on every side.
                this.targetOffsetMax = new Vector2(this.initialOffsetMax.x + this.borderThickness, this.initialOffsetMax.y + this.borderThickness);
                this.targetOffsetMin = new Vector2(this.initialOffsetMin.x - this.borderThickness, this.initialOffsetMin.y - this.borderThickness);
                this.innerShadow.enabled = true;
            }

            // The circle's top edge moves by the outer shadow's top offset; for example, a shadow
            // offsetMax.y of -6 moves it from 0 to -6.
            this.targetCircleOffsetMax = new Vector2(this.initialCircleOffsetMax.x, this.initialCircleOffsetMax.y + this.outerShadow.rectTransform.offsetMax.y);
            this.outerShadow.enabled = false;

            if (this.gameObject.activeInHierarchy && this.scaler != null)
            {
                this.scaler.ScaleToOneAndDisable();
            }
            else if(this.scaler != null)
            {
                this.scaler.enabled = false;
            }
        }
        else
        {
            this.targetCircleColor = this.initialCircleColor;
            this.targetTextColor = this.initialTextColor;

            this.targetOffsetMax = this.initialOffsetMax;
            this.targetOffsetMin = this.initialOffsetMin;

            this.targetCircleOffsetMax = this.initialCircleOffsetMax;
            
            this.innerShadow.enabled = false;
            this.outerShadow.enabled = true;

            if (this.scaler != null)
            {
                this.scaler.enabled = true;
            }
        }
        // Unity can't start coroutines on an inactive GameObject, so that case falls back to an
        // immediate update.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(this.RefreshRoutine());
        }
        else
        {
            this.RefreshImmediately();
        }
    }

    /// <summary>
    /// Lerps from the values on screen when the lock is taken, not from the rest values, and reads
    /// the targets each frame, so a later Refresh redirects it mid-way.
    /// </summary>
    private IEnumerator RefreshRoutine()
    {
        while (this.inTransition)
        {
            yield return null;
        }
        this.inTransition = true;

        Color currentCircleColor = this.circle.color;
        Color currentTextColor = this.textLabel.color;

        Vector2 currentOffsetMax = this.innerShadow.rectTransform.offsetMax;
        Vector2 currentOffsetMin = this.innerShadow.rectTransform.offsetMin;
        Vector2 currentCircleOffsetMax = this.circle.rectTransform.offsetMax;

        float transitionStatus = 0f;
        while (transitionStatus < 1.0f)
        {
            // At speed 10 and about 60 fps, each frame adds roughly 0.167, so the loop finishes in
            // about 6 frames; the clamp makes the last frame land exactly on the targets.
            transitionStatus += Time.smoothDeltaTime * this.transitionSpeed;
            transitionStatus = Mathf.Clamp(transitionStatus, 0f, 1f);

            Vector2 offsetMax = Vector2.Lerp(currentOffsetMax, this.targetOffsetMax, transitionStatus);
            Vector2 offsetMin = Vector2.Lerp(currentOffsetMin, this.targetOffsetMin, transitionStatus);
            Vector2 circleOffsetMax = Vector2.Lerp(currentCircleOffsetMax, this.targetCircleOffsetMax, transitionStatus);

            this.innerShadow.rectTransform.offsetMax = offsetMax;
            this.innerShadow.rectTransform.offsetMin = offsetMin;
            this.circle.rectTransform.offsetMax = circleOffsetMax;

            this.circle.color = Color.Lerp(currentCircleColor, this.targetCircleColor, transitionStatus);
            this.textLabel.color = Color.Lerp(currentTextColor, this.targetTextColor, transitionStatus);
            

            yield return null;
        }

        this.inTransition = false;
        
        // Expansion starts only after a toggle-on transition has fully finished.
        if(this.Toggled && this.expandOnClick)
        {
            StartCoroutine(ExpandRoutine());
        }
    }

    /// <summary>
    /// Leaves inTransition untouched.
    /// </summary>
    private void RefreshImmediately()
    {
        this.innerShadow.rectTransform.offsetMax = this.targetOffsetMax;
        this.innerShadow.rectTransform.offsetMin = this.targetOffsetMin;
        this.circle.rectTransform.offsetMax = this.targetCircleOffsetMax;
        this.circle.color = this.targetCircleColor;
        this.textLabel.color = this.targetTextColor;
    }

    #endregion

    #region Expand

    /// <summary>
    /// Expands regardless of expandOnClick.
    /// </summary>
    public void Expand()
    {
        StartCoroutine(ExpandRoutine());
    }

    private IEnumerator ExpandRoutine()
    {
        while (this.inTransition)
        {
            yield return null;
        }

        // Moving the toggle to the end of its parent's children draws the grown circle above its
        // siblings.
        this.transform.SetAsLastSibling();

        this.inTransition = true;

        this.textLabel.enabled = false;

        if (scaler != null)
        {
            scaler.enabled = false;
        }

        Vector3 currentScale = this.circle.transform.localScale;

        float transitionStatus = 0f;
        while (transitionStatus < 1.0f)
        {
            // At speed 10 progress grows by 2.5 per second, so expansion takes about 0.4 s; only
            // the circle's transform is scaled, starting from its current scale.
            transitionStatus += Time.smoothDeltaTime * transitionSpeed * 0.25f;
            transitionStatus = Mathf.Clamp(transitionStatus, 0f, 1f);

            Vector3 scale = Vector3.Lerp(currentScale, this.expandedScale, transitionStatus);

            circle.transform.localScale = scale;
            yield return null;
        }

        this.inTransition = false;
        Expanded = true;
    }

    #endregion

    #region Reset

    public void Reset()
    {
        textLabel.enabled = true;

        circle.transform.localScale = Vector3.one;

        // The ButtonAnimator is re-enabled only for an untoggled toggle, following the same rule
        // Refresh uses.
        if (Toggled == false && scaler != null)
        {
            scaler.enabled = true;
        }

        Expanded = false;
    }

    #endregion

    #region Fade

    /// <summary>
    /// The animated path needs an active object, an Animator and a CanvasGroup; otherwise the text
    /// is set and the callback runs immediately. Each index step delays the start by 0.05 s, so i =
    /// 3 waits 0.15 s.
    /// </summary>
    public void FadeOutAndSetText(string label, int i = 0, System.Action callback = null)
    {
        if(this.gameObject.activeInHierarchy && this.animator != null && this.canvasGroup != null)
        {
            StartCoroutine(this.FadeOutAndSetTextRoutine(label, i, callback));
        }
        else
        {
            this.SetText(label);
            if(callback != null)
            {
                callback();
            }
        }
    }

    private IEnumerator FadeOutAndSetTextRoutine(string label, int index = 0, System.Action callback = null)
    {
        while (this.inTransition)
        {
            yield return null;
        }

        this.inTransition = true;

        float time = 0.05f * index;
        yield return new WaitForSeconds(time);

        this.animator.enabled = true;
        animator.SetBool("FadeOut", true);
        // Waits for the "FadeOut" animation to bring the CanvasGroup alpha to 0; inTransition
        // stays set afterwards until FadeInRoutine clears it.
        while (this.canvasGroup.alpha > 0.0f)
        {
            yield return null;
        }

        animator.SetBool("FadeOut", false);

        SetText(label);

        if(callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Only a UI Text label is changed. A label of exactly two space-separated parts is split
    /// across two lines, so "Hello World" becomes "Hello\r\nWorld", while "A B C" stays as it is.
    /// </summary>
    private void SetText(string label)
    {
        Text targetText = this.textLabel as Text;

        if(targetText == null)
        {
            return;
        }

        string[] split = label.Split(' ');
        if(split.Length == 2)
        {
            label = split[0] + "\r\n" + split[1];
        }

        targetText.text = label;
    }

    /// <summary>
    /// Unlike fade-out, this needs no CanvasGroup; without an Animator or an active object, only
    /// the callback runs.
    /// </summary>
    public void FadeIn(int index = 0, System.Action callback = null)
    {
        if (gameObject.activeInHierarchy && this.animator != null)
        {
            StartCoroutine(FadeInRoutine(index, callback));
        }
        else if (callback != null)
        {
            callback();
        }
    }

    private IEnumerator FadeInRoutine(int index = 0, System.Action callback = null)
    {
        float time = 0.05f * index;
        yield return new WaitForSeconds(time);

        animator.SetBool("FadeIn", true);
        // Polls base layer 0 until it reaches the "RoundToggleIdle" state, then switches the
        // Animator off and releases the lock that the fade-out took.
        while (!animator.GetCurrentAnimatorStateInfo(0).IsName("RoundToggleIdle"))
        {
            yield return null;
        }
        animator.SetBool("FadeIn", false);
        animator.enabled = false;
        this.inTransition = false;

        if(callback != null)
        {
            callback();
        }
    }
    #endregion
}
