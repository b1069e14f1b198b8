// Stand-in for TouchKit's two-finger pinch recognizer. Written from the callers: events when a pinch changes and
// ends, the scale change and the move of the fingers' centre. It never fires on a desktop without touches.
using System;
using UnityEngine;

public class PinchRecognizer : TouchKitGestureRecognizer
{
    public event Action<PinchRecognizer> gestureRecognizedEvent;
    public event Action<PinchRecognizer> gestureCompleteEvent;

    // Scale change since the last recognized step (0 while no pinch happens).
    public float deltaScale { get; private set; }

    // Move of the two fingers' centre since the last recognized step.
    public Vector2 GetDifferenceInCenterPosition()
    {
        return Vector2.zero;
    }
}
