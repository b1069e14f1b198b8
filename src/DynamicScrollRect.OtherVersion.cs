using UnityEngine;
using UnityEngine.UI;
using UniRx;

/// <summary>
/// Enables the ScrollRect only when content overflows the viewport on an axis that allows
/// scrolling. Otherwise it can snap the content back to its origin.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class DynamicScrollRect :
    MonoBehaviour
{
    ScrollRect scrollRect;
    public bool CenterWhenDisabled = true;

    /// <summary>
    /// Retrieve the transform that stores the collection of list items.
    /// </summary>
    public RectTransform Content
    {
        get { return this.scrollRect.content; }
    }


    public RectTransform Viewport
    {
        get { return this.scrollRect.viewport; }
    }


    /// <summary>
    /// Some additional initialization for a dynamically built widget.
    /// </summary>
    public
    void 
    Initialize()
    {
        // Runs at the end of the current frame, after layout has sized the content. AddTo cancels
        // it if this component is destroyed first.
        Observable
            .TimerFrame(0, FrameCountType.EndOfFrame)
            .Subscribe(_ => EvalScrollability())
            .AddTo(this);
    }

    void Awake()
    {
        // readonly reference to ScrollRect component
        this.scrollRect = GetComponent<ScrollRect>();

        // enabled scrollrect component as function of whether content
        // exceeds viewport
        this.scrollRect.enabled = false;
    }


    /// <returns>true if the inner content extends beyond the view bounds</returns>
    bool 
    EvalScrollability()
    {
        // For example, a vertical-only rect whose content is 500 high in a 400-high viewport is
        // enabled. Equal sizes leave it disabled.
        this.scrollRect.enabled = 
            (this.scrollRect.horizontal 
                && this.Content.rect.width > this.Viewport.rect.width) 
            || 
            (this.scrollRect.vertical 
                && this.Content.rect.height > this.Viewport.rect.height)
        ;

        if (this.scrollRect.enabled) {
            Align();
        }
        else
        {
            CenterContent();
        }
        
        return this.scrollRect.enabled;
    }


    void Align()
    {
        // scroll to starting position
        if (this.scrollRect.horizontal)
        {
            // Normalized 0 is the left edge horizontally and the bottom edge vertically.
            this.scrollRect.horizontalNormalizedPosition = 0;
        }
        
        if (this.scrollRect.vertical)
        {
            this.scrollRect.verticalNormalizedPosition = 0;
        }
    }

    void CenterContent()
    {
        if (this.scrollRect.enabled || ! this.CenterWhenDisabled) return;

        var content = (RectTransform)this.scrollRect.content.transform;
        var pos = content.anchoredPosition;

        if (scrollRect.horizontal)
        {
            // Rounding leaves offsets under half a pixel alone: 0.4 is kept, while 0.6 is reset to
            // 0.
            if (Mathf.RoundToInt(pos.x) != 0) 
            {
                pos.x = 0;
                content.anchoredPosition = pos;
            }
        }

        if (scrollRect.vertical)
        {
            if (Mathf.RoundToInt(pos.y) != 0)
            {
                pos.y = 0;
                content.anchoredPosition = pos;
            }
        }
    }
}
