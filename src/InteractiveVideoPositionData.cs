/*
 * Describes where and how large the interactive video sits, as fractions of its parent, from a
 * given song time onward; the two factory methods build the fixed right-corner layout (offset by
 * half, quarter size) and the fullscreen layout.
 */
using System;
using UnityEngine;

public class InteractiveVideoPositionData
{
    public static InteractiveVideoPositionData CreateRightCornerData(TimeSpan activeFrom)
    {
        return new InteractiveVideoPositionData
        {
            ActiveFrom = activeFrom,
            NormalizedPosition = new Vector2(0.5f, 0.5f),
            NormalizedScale = new Vector2(0.25f, 0.25f)
        };
    }

    public static InteractiveVideoPositionData CreateFullscreenData(TimeSpan activeFrom)
    {
        return new InteractiveVideoPositionData
        {
            ActiveFrom = activeFrom,
            NormalizedPosition = new Vector2(0, 0),
            NormalizedScale = new Vector2(1, 1)
        };
    }

    public TimeSpan ActiveFrom;
    public Vector2 NormalizedPosition;
    public Vector2 NormalizedScale;
}
