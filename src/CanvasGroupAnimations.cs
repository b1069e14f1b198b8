/*
 * Runs fade and swap animations on CanvasGroups as coroutines started on CoroutineRunner.Instance.
 * Swap, SwapTo, FadeIn and FadeOut all go through StartSwap. StartSwap stops any swap already
 * recorded for either group, starts one SwapRoutine, and records its handle under both groups in
 * the shared static runningAnimations map. SwapRoutine fades the outgoing group to 0 and
 * deactivates it, then activates the incoming group and fades it to 1, with FadeRoutine driving
 * each step. FadeTo runs FadeRoutine alone and is not recorded in the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * Helper class to create UI animations using extensions methods.
 * Stores Coroutine reference of current animation for a CanvasGroup to prevent execution conflict.
 */
public static class CanvasGroupAnimations
{
    /// <summary>
    /// Both groups of one swap map to the same coroutine handle; an entry goes away when its swap
    /// finishes or when a newer swap on that group stops it.
    /// </summary>
    private static Dictionary<CanvasGroup, Coroutine> runningAnimations = new Dictionary<CanvasGroup, Coroutine>();


    /**
     * Swaps CanvasGroups with fading transition
     */
    public static void Swap(CanvasGroup from, CanvasGroup to, float speed, Action onComplete = null)
    {
        StartSwap(from, to, speed, onComplete);
    }


    /**
     * Swaps CanvasGroups with fading transition (extension method)
     */
    public static void SwapTo(this CanvasGroup from, CanvasGroup to, float speed = 1, Action onComplete = null)
    {
        StartSwap(from, to, speed, onComplete);
    }


    /**
     * Fades CanvasGroup to given alpha value (extension method)
     */
    public static void FadeTo(this CanvasGroup canvasGroup, float targetAlpha, float speed = 1)
    {
        CoroutineRunner.Instance.StartCoroutine(FadeRoutine(canvasGroup, targetAlpha, speed));
    }


    /**
     * Fades in CanvasGroup (extension method)
     */
    public static void FadeIn(this CanvasGroup canvasGroup, float speed = 1, Action onComplete = null)
    {
        // A null outgoing group skips the fade-out, so the group fades in from its current alpha.
        Swap(null, canvasGroup, speed, onComplete);
    }


    /**
     * Fades out CanvasGroup (extension method)
     */
    public static void FadeOut(this CanvasGroup canvasGroup, float speed = 1, Action onComplete = null)
    {
        Swap(canvasGroup, null, speed, onComplete);
    }


    /**
     * Swaps CanvasGroups with fading transition
     */
    private static void StartSwap(CanvasGroup from, CanvasGroup to, float speed, Action onComplete)
    {
        // Stopping an earlier swap on either group first keeps two coroutines from writing the
        // same alpha at once.
        if (from != null && runningAnimations.ContainsKey(from))
        {
            CoroutineRunner.Instance.StopCoroutine(runningAnimations[from]);
            runningAnimations.Remove(from);
        }
        if (to != null && runningAnimations.ContainsKey(to))
        {
            CoroutineRunner.Instance.StopCoroutine(runningAnimations[to]);
            runningAnimations.Remove(to);
        }

        // Runs only if SwapRoutine reaches its end, and clears the map entries before the caller's
        // callback.
        Action onFinished = delegate
        {
            if (from != null)
            {
                runningAnimations.Remove(from);
            }
            if (to != null)
            {
                runningAnimations.Remove(to);
            }
            if (onComplete != null)
            {
                onComplete();
            }
        };
        Coroutine coroutine = CoroutineRunner.Instance.StartCoroutine(SwapRoutine(from, to, speed, onFinished));
        if (from != null)
        {
            runningAnimations.Add(from, coroutine);
        }
        if (to != null)
        {
            runningAnimations.Add(to, coroutine);
        }
    }


    /**
     * Fades out current CanvasGroup and fades in target CanvasGroup (coroutine)
     */
    private static IEnumerator SwapRoutine(CanvasGroup from, CanvasGroup to, float speed, Action onComplete = null)
    {
        if (from != null)
        {
            from.blocksRaycasts = false;
            IEnumerator fadeOut = FadeRoutine(from, 0, speed);
            // Stepping the inner fade by hand and re-yielding each value keeps fade-out and
            // fade-in inside one coroutine, so the one stored handle can stop both.
            while (fadeOut.MoveNext())
            {
                yield return fadeOut.Current;
            }
            // Checked again because the group can be destroyed during the yields, and Unity's null
            // comparison is true for destroyed objects.
            if (from != null)
            {
                from.gameObject.SetActive(false);
                from.blocksRaycasts = true;
            }
        }
        if (to != null)
        {
            // The incoming group takes no pointer raycasts until its fade-in has finished.
            to.blocksRaycasts = false;
            to.gameObject.SetActive(true);
            IEnumerator fadeIn = FadeRoutine(to, 1, speed);
            while (fadeIn.MoveNext())
            {
                yield return fadeIn.Current;
            }
            if (to != null)
            {
                to.blocksRaycasts = true;
            }
        }
        if (onComplete != null)
        {
            onComplete();
        }
    }


    /**
     * Fades CanvasGroup to given alpha value within given seconds
     */
    public static IEnumerator FadeRoutine(CanvasGroup canvasGroup, float targetAlpha, float speed)
    {
        float startAlpha = canvasGroup.alpha;
        float progress = 0;

        while (progress < 1f)
        {
            // Progress grows by speed per second, so a fade lasts about 1/speed seconds; speed 2
            // gives roughly 0.5 s.
            progress += Time.smoothDeltaTime * speed;
            progress = Mathf.Clamp(progress, 0, 1);

            if (canvasGroup != null)
            {
                // Interpolates from the alpha read at the start: startAlpha 0.4, target 0 and
                // progress 0.5 give 0.2.
                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, progress);
                yield return null;
            }
            else
            {
                yield break;
            }
        }
    }
}
