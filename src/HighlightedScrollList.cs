using DG.Tweening;
using UnityEngine;

public class HighlightedScrollList : ScrollList
{
    /// <summary>
    /// RectTransform that serves as highlight behind selected item
    /// </summary>
    public RectTransform SelectedItemHighlight;

    /// <summary>
    /// Minimum highlighted width
    /// </summary>
    public int HighlightMinWidth;

    /// <summary>
    /// Set centered item and move highlight
    /// </summary>
    /// <param name="item"></param>
    protected override void CenterOnSelected(ScrollListItem item)
    {
        // Center on seleceted item
        base.CenterOnSelected(item);

        // Update size of the highlight
        var width = item.text.rectTransform.rect.width + 100;
        // Text width plus 100 padding; a text 60 wide gives 160, raised to HighlightMinWidth 200
        // if set. Zero disables the minimum.
        if (HighlightMinWidth > 0 && width < HighlightMinWidth)
        {
            width = HighlightMinWidth;
        }
        // Only the width is tweened, over 0.2 seconds; the height stays.
        SelectedItemHighlight.DOSizeDelta(new Vector2(width, SelectedItemHighlight.sizeDelta.y), 0.2f);
    }
}
