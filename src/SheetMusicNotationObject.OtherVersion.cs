/*
 * Gives a notation object one ColorUpdater, added in Awake, that recolors every UI graphic
 * registered through AddUIGraphicForColoring. A color can optionally be remembered as
 * originalColor. The object also builds up a ball hit position: the first call creates it, and
 * later calls keep the highest y seen while moving x to the latest coordinate.
 */
using System;
using UnityEngine;

public class SheetMusicNotationObject : MonoBehaviour
{
    public int Staff { get; set; }
    public ColorUpdater notationObjectsColorUpdater;
    public Color originalColor;
    public int correspondingExerciseEventId = -1;
    public VoiceBallFeedbackSpawner.BallHitPosition ballHitPosition;

    void Awake()
    {
        notationObjectsColorUpdater = gameObject.AddComponent<ColorUpdater>();
    }

    public void SetColor(Color newColor, bool storeNewColor)
    {
        if (storeNewColor)
        {
            originalColor = newColor;
        }
        // Needs Awake to have run, since the updater is created there.
        notationObjectsColorUpdater.UpdateColors(newColor);
    }

    public void AddUIGraphicForColoring(UnityEngine.UI.Graphic g)
    {
        notationObjectsColorUpdater.colorSettables.Add(new LegacyGraphicColorSettable(g));
    }

    public void AddOrExtendBallHitPosition(
        TimeSpan timeCoordinate, Vector3 ballHitCoordinate)
    {
        if (ballHitPosition == null)
        {
            ballHitPosition = new VoiceBallFeedbackSpawner.BallHitPosition(
                timeCoordinate, ballHitCoordinate);
        }
        else
        {
            // We want the ball to reach the highest point of the note,
            // therefore we care for the local maxima.
            if (ballHitPosition.position.y < ballHitCoordinate.y)
            {
                // Example: a hit at (0, 2) and then one at (5, 1) leaves the position at (5, 2).
                ballHitPosition.position.y = ballHitCoordinate.y;
            }
            ballHitPosition.position.x = ballHitCoordinate.x;
        }
    }
}
