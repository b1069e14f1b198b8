// Stand-in for TouchKit's one-finger rotation recognizer (a finger circling a target point). Written from the callers:
// the target point, the rotation since the last step, and the event raised per step. It never fires on a desktop
// without touches.
using System;
using UnityEngine;

public class OneFingerRotationRecognizer : TouchKitGestureRecognizer
{
    public event Action<OneFingerRotationRecognizer> gestureRecognizedEvent;

    // Screen point the finger turns around.
    public Vector2 targetPosition;

    // Degrees turned since the last recognized step (0 while no rotation happens).
    public float deltaRotation { get; private set; }
}
