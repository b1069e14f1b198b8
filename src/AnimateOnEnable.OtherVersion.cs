/*
 * Plays this object's Animation on request, or defers the request until the object is next enabled
 * if it is inactive. If the object is disabled while a play is marked, it snaps to the clip's last
 * frame.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class AnimateOnEnable : MonoBehaviour {
    private Animation animation;
    private bool playOnEnable;
    private Action callback;

    private bool isPlaying;

    private void Awake() {
        animation = GetComponent<Animation>();
    }

    private void OnEnable() {
        if (playOnEnable) {
            PlayAnimation();
        }
    }

    private void OnDisable() {
        if (isPlaying) {
            // Sampling at the clip's length poses the object at its final frame, so a view
            // disabled mid-animation keeps the end state.
            animation.clip.SampleAnimation(animation.gameObject, animation.clip.length);
            isPlaying = false;
        }
    }

    public void Play(Action callback = null) {
        if (gameObject.activeInHierarchy) {
            this.callback = callback;
            PlayAnimation();
        } else {
            playOnEnable = true;
            this.callback = callback;
        }
    }

    private void PlayAnimation() {
        animation.Play();
        playOnEnable = false;
        // The callback runs as soon as playback starts, not when the clip finishes.
        if (callback != null) {
            callback();
        }
        isPlaying = true;
    }
}
