/*
 * Plays the position tween forward each time the bubble is enabled.
 */
using UnityEngine;

public class HintBubble : MonoBehaviour
{
    public TweenPosition TweenPosition;

    private void OnEnable()
    {
        TweenPosition.PlayForward();
    }
}
