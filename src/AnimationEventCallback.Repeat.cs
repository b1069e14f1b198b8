/*
 * Forwards an animation's finish call to the serialized onFinishedEvent UnityEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationEventCallback : MonoBehaviour
{
    public UnityEvent onFinishedEvent;

    // Called by the animation
    void OnAnimationFinished()
    {
        onFinishedEvent.Invoke();
    }
}
