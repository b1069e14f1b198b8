/*
 * Base for the ear puzzle's UI pieces: it keeps the owning level passed to Initialize, lazily
 * caches its own RectTransform and the menu page's, and computes an on-screen rectangle, while
 * subclasses supply Activate, Reset and Prepare.
 */
using UnityEngine;
public abstract class EarPuzzleComponent : MonoBehaviour
{
    protected EarPuzzleLevel puzzleLevel;
    private RectTransform rectTransform;
    private RectTransform canvasRectTransform;
    private Rect componentRect;

    public RectTransform RectTransform
    {
        get
        {
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            return rectTransform;
        }
    }

    public RectTransform CanvasRectTransform
    {
        get
        {
            if (canvasRectTransform == null)
                canvasRectTransform = MenuPage< EarPuzzleMenuPage >.Instance.GetComponent<RectTransform>();

            return canvasRectTransform;
        }
    }

    /// <summary>
    /// Rebuilt on each read: the local rect size is multiplied by the canvas scale and centered on
    /// the world position, e.g. a 100x50 rect at scale 0.5 and position (200,100) gives size 50x25
    /// with origin (175,87.5).
    /// </summary>
    public Rect ComponentRect
    {
        get
        {
            Vector3 scale = CanvasRectTransform.localScale;

            Vector2 rectSize = RectTransform.rect.size;
            rectSize.Scale(scale);

            componentRect = new Rect(new Vector2(RectTransform.position.x - rectSize.x / 2, RectTransform.position.y - rectSize.y / 2), rectSize);

            return componentRect;
        }
    }

    public bool PositionChanged;

    public virtual void Initialize(EarPuzzleLevel puzzleLevel)
    {
        this.puzzleLevel = puzzleLevel;
    }

    public abstract void Activate();
    public abstract void Reset();
    public abstract void Prepare();
}
