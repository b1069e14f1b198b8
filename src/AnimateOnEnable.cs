using System;
using UnityEngine;

/// <summary>
/// Plays the attached Animation, or waits until the object is active again. The callback runs as
/// soon as playback starts, not when the clip ends.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimateOnEnable : MonoBehaviour {
    private bool playOnEnable;
    private Action callback;
    private bool isPlaying;

    protected Animation Animation { get; private set; }

    void Awake()
    {
        Animation = GetComponent<Animation>();
    }

    private void OnEnable() {
        if (playOnEnable) {
            PlayAnimation();
        }
    }

    private void OnDisable() {
        if (isPlaying) {
            // GameObjects shouldn't animate while deactivated, therefore force the animation to the last frame
            Animation.clip.SampleAnimation(Animation.gameObject, Animation.clip.length);
            // The clip is left on its last frame, so the next Play starts from a finished pose.
            isPlaying = false;
        }
    }

    public void Play(Action onPlayed = null) {

        if (gameObject.activeInHierarchy) {
            callback = onPlayed;
            PlayAnimation();
        } else {
            // GameObjects shouldn't animate while inactive (they can't, in fact),
            // so only after the next enabling will the animation play.
            playOnEnable = true;
            // Only the latest callback is kept if Play is called several times while inactive.
            callback = onPlayed;
        }
    }

    private void PlayAnimation() {
        Animation.Play();
        playOnEnable = false;
        if (callback != null) {
            callback();
        }
        isPlaying = true;
    }
}
