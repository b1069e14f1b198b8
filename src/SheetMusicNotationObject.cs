/*
 * Lets a notation object be recoloured through a ColorUpdater that Awake adds, with Graphic and
 * CanvasGroup wrappers as its IColorSettable entries. It also keeps a single ball-hit position,
 * created by the first note and extended by later ones.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class SheetMusicNotationObject : MonoBehaviour
{
    public int Staff { get; set; }
    public ColorUpdater notationObjectsColorUpdater;
    /// <summary>
    /// Only updated when SetColor is called with storeAsOriginalColor true.
    /// </summary>
    public Color originalColor;
    public int correspondingExerciseEventId = -1;
    public SheetMusicUtils.BallHitPosition ballHitPosition;

    void Awake()
    {
        // The updater exists only after Awake, which SetColor and AddUIGraphicForColoring need.
        notationObjectsColorUpdater = gameObject.AddComponent<ColorUpdater>();
    }

    public void SetColor(Color col, bool storeAsOriginalColor)
    {
        if (storeAsOriginalColor)
        {
            originalColor = col;
        }
        notationObjectsColorUpdater.UpdateColors(col);
    }

    public void AddUIGraphicForColoring(Graphic graph)
    {
        notationObjectsColorUpdater.colorSettables.Add(new ColorableUIGraphic(graph));
    }

    /// <summary>
    /// The first call creates the position; later calls keep its beat time, take the larger y and
    /// take the newest x.
    /// </summary>
    public void AddOrExtendBallHitPosition(TimeSpan beatTime, Vector3 screenPosition)
    {
        if (ballHitPosition == null)
        {
            ballHitPosition = new SheetMusicUtils.BallHitPosition(beatTime, screenPosition);
        }
        else
        {
            if (ballHitPosition.position.y < screenPosition.y)
            {
                ballHitPosition.position.y = screenPosition.y; //hit bars should always be at the lower end of note areas
            }
            ballHitPosition.position.x = screenPosition.x; //if a hit bar is extended the x position is the one of the most recent added note
        }
    }
}

public class ColorableUIGraphic : IColorSettable
{
    public Graphic graphic;

    public ColorableUIGraphic(Graphic graphic)
    {
        this.graphic = graphic;
    }

    public void SetColor(Color col)
    {
        graphic.color = col;
    }
}

public class ColorableCanvasGroup : IColorSettable
{
    public CanvasGroup canvasGroup;

    public ColorableCanvasGroup(CanvasGroup canvasGroup)
    {
        this.canvasGroup = canvasGroup;
    }

    public void SetColor(Color col)
    {
        // Only the alpha channel applies to a canvas group.
        canvasGroup.alpha = col.a;
    }
}
