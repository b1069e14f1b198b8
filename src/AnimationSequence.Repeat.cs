/*
 * Reveals a list of Animation targets one after another: Awake hides every target object,
 * PlayAnimationSequence activates and plays each in list order, and disabling the component snaps
 * every clip to its last frame. A single index moves through the list and is never reset, so a
 * sequence runs only once per component.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class AnimationSequence : MonoBehaviour
{

    public List<Animation> animations;
    public bool waitForEnd;

    public float nextStartDelay = 0.3f;

    int currentAnimation = 0;

    public bool Finished
    {
        get
        {
            // True once the index has passed the last entry; with an empty list it is true from
            // the start and nothing plays.
            return (currentAnimation >= animations.Count);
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
            anim.clip.SampleAnimation(anim.gameObject, anim.clip.length);
        }
    }

    public void Initialize()
    {
        foreach (Animation a in animations)
        {
            if(a == null)
            {
                Debug.LogError("Null animation in AnimationSequence on " + transform.parent.gameObject.name + "/" + gameObject.name);
                break;
            }
            a.gameObject.SetActive(false);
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

            // After the fixed delay, it optionally keeps waiting until the current clip stops,
            // then advances and starts a fresh coroutine for the next entry.
            yield return new WaitForSeconds(nextStartDelay);

            while (waitForEnd && animations[currentAnimation].isPlaying)
                yield return null;
                        
            currentAnimation++;
            StartCoroutine(PlayAnimationRoutine());
        }
    }

}
