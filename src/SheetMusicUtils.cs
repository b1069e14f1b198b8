using System;
using UnityEngine;

/// <summary>
/// Shared pieces of the sheet-music view.
/// </summary>
public static class SheetMusicUtils
{
    /// <summary>
    /// Where and when the ball hits a notation object: the beat's time and the hit point on screen
    /// (SheetMusicNotationObject widens it as notes are added).
    /// </summary>
    public class BallHitPosition
    {
        public TimeSpan time;
        public Vector3 position;

        public BallHitPosition(TimeSpan time, Vector3 position)
        {
            this.time = time;
            this.position = position;
        }
    }
}
