/*
 * Plays a list of Animation components one after another. Awake hides every target object;
 * PlayAnimationSequence starts a coroutine that activates and plays the current entry, waits,
 * advances the shared index and restarts itself until Finished. Disabling the component snaps each
 * clip to its last frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimationSequence : MonoBehaviour
{
    public List<Animation> animations;
    public float nextStartDelay = 0.3f;
    public bool waitForEnd;

    /// <summary>
    /// Index of the next entry; it only grows, so once it reaches the list count further calls play
    /// nothing.
    /// </summary>
    int currentAnimation;

    public bool Finished
    {
        get
        {
            return currentAnimation >= animations.Count;
        }
    }

    void Awake()
    {
        Initialize();
    }

    void OnDisable()
    {
        foreach (Animation anim in animations)
        {
            // Sampling at the clip's length leaves each object posed on its final frame even if
            // playback stopped early.
            anim.clip.SampleAnimation(anim.gameObject, anim.clip.length);
        }
    }

    public void Initialize()
    {
        foreach(Animation anim in animations)
        {
            if (anim == null)
            {
                Debug.LogError("Null animation in AnimationSequence on " + transform.parent.gameObject.name + "/" + gameObject.name);
                return;
            }
            
            anim.gameObject.SetActive(false);
        }
    }

    public void PlayAnimationSequence()
    {
        StartCoroutine(PlayAnimationRoutine());
    }

    IEnumerator PlayAnimationRoutine()
    {
        if (!Finished)
        {
            animations[currentAnimation].gameObject.SetActive(true);
            animations[currentAnimation].Play();

            yield return new WaitForSeconds(nextStartDelay);

            // The delay always runs first, so a 1 s clip with waitForEnd advances after about 1 s
            // instead of 0.3 s.
            while (waitForEnd && animations[currentAnimation].isPlaying)
                yield return null;

            currentAnimation++;

            StartCoroutine(PlayAnimationRoutine());
        }        
    }
}
