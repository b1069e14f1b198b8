/*
 * Says where and how large the instruction video is drawn from a given time, in normalized units.
 * There are two presets: full size from (0, 0), or quarter size placed at (0.5, 0.5).
 */
using System;
using UnityEngine;

public class InstructionVideoLayout
{
    public TimeSpan ActiveFrom;
    public Vector2 NormalizedPosition;
    public Vector2 NormalizedScale;

    public static InstructionVideoLayout CreateFullScreen(TimeSpan time)
    {
        return new InstructionVideoLayout
        {
            ActiveFrom = time,
            NormalizedPosition = new Vector2(0f, 0f),
            NormalizedScale = new Vector2(1f, 1f)
        };
    }

    public static InstructionVideoLayout CreateSmallScreenRightBottom(TimeSpan time)
    {
        return new InstructionVideoLayout
        {
            ActiveFrom = time,
            NormalizedPosition = new Vector2(0.5f, 0.5f),
            NormalizedScale = new Vector2(0.25f, 0.25f)
        };
    }
}
