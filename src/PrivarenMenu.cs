/*
 * Drives a menu through Opening, Opened, Closing and Closed. Open activates the object, plays the
 * tweeners forward and the open clips, waits in WaitUntilAllAnimationsFinished, then marks the
 * menu Opened. Close plays the tweeners in reverse and the close clips, waits the same way, then
 * destroys or deactivates the object. Both are coroutines, so the caller must run them with
 * StartCoroutine. Animation setup runs in Start, and also at the start of Open when no tweener is
 * set yet, so a menu opened before its Start still gets its default fade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrivarenMenu : MonoBehaviour
{
    public enum eState { Opening, Opened, Closing, Closed }

    public string menuId;
    public bool destroyWhenClosed;

    public bool mustStayOpened;

    public AnimationClip[] openAnimations;
    public AnimationClip[] closeAnimations;

    public UITweener tweener;
    public UITweener secondaryTweener;
    /// <summary>
    /// When true and no tweener is assigned, IntializeAnimations adds a 0.2 s TweenAlpha from 0 to
    /// 1.
    /// </summary>
    public bool useDefaultIfNoTweener;

    private Animation animationReference;

    private eState state = eState.Closed;

    public eState State { get { return state; } }
    /// <summary>
    /// Looks up the Canvas on every access and gives null when the object has none.
    /// </summary>
    public Canvas Canvas { get { return GetComponent<Canvas>(); } }

    public Action OnBackButtonPressed { get; set; }

    public virtual IEnumerator Open()
    {
        state = eState.Opening;

        // Make sure we can activate the game object
        gameObject.SetActive(true);

        //run the animations
        if (tweener == null)
        {
            // Open can run before Start. Once this call sets tweener, the tweener check in
            // IntializeAnimations keeps Start from adding a second fade.
            IntializeAnimations();
        }
        if (tweener != null)
        {
            tweener.PlayForward();
        }
        if (secondaryTweener != null)
        {
            secondaryTweener.PlayForward();
        }
        RunAnimations(openAnimations);

        //wait until animations end
        yield return StartCoroutine(WaitUntilAllAnimationsFinished());

        //finish transition
        state = eState.Opened;
    }

    public IEnumerator WaitUntilAllAnimationsFinished()
    {
        // The waits run one after another: first the legacy Animation, then each tweener. A
        // tweener counts as finished once its component is disabled.
        while (animationReference != null && animationReference.isPlaying)
        {
            yield return null;
        }
        while (tweener != null && tweener.enabled)
        {
            yield return null;
        }
        while (secondaryTweener != null && secondaryTweener.enabled)
        {
            yield return null;
        }
    }

    public bool RunAnimations(AnimationClip[] clips)
    {
        // Gives false when there is no Animation component or no clips; Close uses the result to
        // decide on its extra frame.
        if (animationReference == null || clips == null || clips.Length == 0)
            return false;

        for (int i = 0; i < clips.Length; ++i)
        {
            // Each clip is played by its name, so it must already be on the Animation component
            // under that name.
            animationReference.Play(clips[i].name);
        }
        return true;
    }

    public virtual IEnumerator Close()
    {
        state = eState.Closing;

        //run the animations
        if (tweener != null)
        {
            tweener.PlayReverse();
        }
        if (secondaryTweener != null)
        {
            secondaryTweener.PlayReverse();
        }
        bool ranCloseAnimation = RunAnimations(closeAnimations);
        if (ranCloseAnimation)
        {
            yield return null;
        }

        //wait until animations end
        yield return StartCoroutine(WaitUntilAllAnimationsFinished());

        //finish transition
        state = eState.Closed;

        // Destroying the object runs OnDestroy, which unregisters the menu from
        // PrivarenMenuManager.
        if (destroyWhenClosed)
        {
            Destroy(gameObject);
        }
        else if (gameObject != null)
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void Start()
    {
        IntializeAnimations();
    }

    private void IntializeAnimations()
    {
        animationReference = gameObject.GetComponent<Animation>();

        // The default fade goes from 0 to 1, so PlayForward in Open fades the menu in and
        // PlayReverse in Close fades it out.
        if (tweener == null && useDefaultIfNoTweener)
        {
            //default fade out and in

            TweenAlpha tweenAlpha = gameObject.AddComponent<TweenAlpha>();
            tweenAlpha.from = 0.0f;
            tweenAlpha.to = 1.0f;
            tweenAlpha.duration = 0.2f;
            // Flat tangents at both keys make the fade ease in and out.
            tweenAlpha.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));
            tweener = tweenAlpha;
        }
    }

    protected virtual void OnDestroy()
    {
        PrivarenMenuManager manager = PrivarenMenuManager.Instance;
        // Skips unregistering when the manager instance is null.
        if (manager != null)
        {
            manager.UnregisterMenu(this);
        }
    }
}
