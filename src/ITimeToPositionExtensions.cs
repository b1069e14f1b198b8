/*
 * Converts a timed item's start and end times into horizontal positions through a time-to-position
 * mapping, and places a game object at the item's start position.
 */
using UnityEngine;

public static class ITimeToPositionExtensions {

    public static float GetWidthForSpan(this ITimeToPosition<float> timeToPosition, ITimed timed)
    {
        // Both ends go through the same mapping, so start at 100 and end at 250 give a width of
        // 150; an end mapped left of the start gives a negative width.
        float start = timeToPosition.GetPosition(timed.Time.Start);
        float end = timeToPosition.GetPosition(timed.Time.End);
        float width = end - start;

        return width;
    }

    public static void SetPositionAndWidth(this ITimeToPosition<float> timeToPosition, GameObject gameObject, ITimed timed)
    {
        float startPosition = timeToPosition.GetPositionForStart(timed);
        VisualsEpoch.RectTransformLayout.SetAnchoredX(gameObject.transform, startPosition);
    }

    public static float GetPositionForStart(this ITimeToPosition<float> timeToPosition, ITimed timed)
    {
        return timeToPosition.GetPosition(timed.Time.Start);
    }
}
