/*
 * Plays the position tween forward each time the bubble is enabled.
 */
using UnityEngine;

#pragma warning disable 1591
public class HintBubble : MonoBehaviour
{
    public TweenPosition TweenPosition;

    private void OnEnable()
    {
        TweenPosition.PlayForward();
    }
}
