/*
 * Fades `CanvasGroup`s with coroutines run on `CoroutineRunner.Instance`. A transition fades the
 * outgoing group to 0 and deactivates it, then activates the incoming group, fades it to 1, and
 * runs the callback. Each group's running transition is recorded in a dictionary, so starting a
 * new transition for either group stops the old one first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CanvasGroupTransition
{
    public static void Transition(UnityEngine.CanvasGroup from, UnityEngine.CanvasGroup to, float speed, Action callback = null)
    {
        TransitionRoutine(from, to, speed, callback);
    }

    public static void TransitionTo(this UnityEngine.CanvasGroup from, UnityEngine.CanvasGroup to, float speed = 1f, Action callback = null)
    {
        TransitionRoutine(from, to, speed, callback);
    }

    /// <summary>
    /// `FadeTo` is not recorded in the dictionary, so later transitions don't cancel it.
    /// </summary>
    public static void FadeTo(this UnityEngine.CanvasGroup cg, float alpha, float speed = 1f)
    {
        CoroutineRunner.Instance.StartCoroutine(FadeToCoroutine(cg, alpha, speed));
    }

    public static void FadeIn(this UnityEngine.CanvasGroup cg, float speed = 1f, Action callback = null)
    {
        Transition(null, cg, speed, callback);
    }

    public static void FadeOut(this UnityEngine.CanvasGroup cg, float speed = 1f, Action callback = null)
    {
        Transition(cg, null, speed, callback);
    }

    private static void TransitionRoutine(UnityEngine.CanvasGroup from, UnityEngine.CanvasGroup to, float speed, Action action)
    {
        // Stopping the old coroutine leaves that group wherever its fade was interrupted. The new
        // fade continues from that alpha.
        if ((from != null) && transitionRotines.ContainsKey(from))
        {
            CoroutineRunner.Instance.StopCoroutine(transitionRotines[from]);
            transitionRotines.Remove(from);
        }
        if ((to != null) && transitionRotines.ContainsKey(to))
        {
            CoroutineRunner.Instance.StopCoroutine(transitionRotines[to]);
            transitionRotines.Remove(to);
        }

        // The wrapper drops both dictionary entries when the transition finishes normally, then
        // runs the caller's callback.
        Action newAction = () =>
            {
                if (from != null)
                {
                    transitionRotines.Remove(from);
                }
                if (to != null)
                {
                    transitionRotines.Remove(to);
                }

                if (action != null)
                {
                    action();
                }
            };
        // One coroutine is stored under both groups, so a later transition touching either group
        // can stop it.
        Coroutine c = CoroutineRunner.Instance.StartCoroutine(TransitionCoroutine(from, to, speed, newAction));
        if (from != null)
        {
            transitionRotines.Add(from, c);
        }
        if (to != null)
        {
            transitionRotines.Add(to, c);
        }
    }

    private static Dictionary<UnityEngine.CanvasGroup, Coroutine> transitionRotines = new Dictionary<UnityEngine.CanvasGroup, Coroutine>();

    private static IEnumerator TransitionCoroutine(UnityEngine.CanvasGroup from, UnityEngine.CanvasGroup to, float speed, Action callback = null)
    {
        if (from != null)
        {
            // Input is blocked during the fade. It is restored only after the group has been
            // deactivated.
            from.blocksRaycasts = false;   // disable input events
            IEnumerator fadeOut = FadeToCoroutine(from, 0f, speed);
            // The inner fade is stepped by hand so its yields pass through this coroutine.
            while (fadeOut.MoveNext())
            {
                yield return fadeOut.Current;
            }
            // Unity's null check is also true for a group destroyed during the fade, which skips
            // touching it.
            if (from != null)
            {
                from.gameObject.SetActive(false);
                from.blocksRaycasts = true;   // enable input events
            }
        }
        if (to != null)
        {
            to.blocksRaycasts = false;   // disable input events
            to.gameObject.SetActive(true);
            IEnumerator fadeIn = FadeToCoroutine(to, 1f, speed);
            while (fadeIn.MoveNext())
            {
                yield return fadeIn.Current;
            }
            if (to != null)
            {
                to.blocksRaycasts = true;     // Enable input events
            }
        }
        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// The start alpha is captured once. Progress grows by `speed` per second, so speed 2 finishes
    /// in about 0.5 seconds. The first step runs before the first yield.
    /// </summary>
    public static IEnumerator FadeToCoroutine(UnityEngine.CanvasGroup cg, float alpha, float speed)
    {
        float from = cg.alpha;
        float lerp = 0f;
        while (lerp < 1)
        {
            lerp += Time.smoothDeltaTime * speed;
            lerp = Mathf.Clamp(lerp, 0, 1);

            if (cg != null)
            {
                cg.alpha = Mathf.Lerp(from, alpha, lerp);
            }
            else
            {
                break;
            }

            yield return null;

        }
    }
}
