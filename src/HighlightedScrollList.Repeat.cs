/*
 * Centers the chosen item through the base list, then tweens the highlight's width over 0.2
 * seconds to the item's text width plus 100, keeping its height.
 */
using DG.Tweening;
using UnityEngine;

public class HighlightedScrollList : ScrollList {
   
    public RectTransform SelectedItemHighlight;
    public int HighlightMinWidth;

	protected override void CenterOnSelected(ScrollListItem item) {
        base.CenterOnSelected(item);
        var width = item.text.rectTransform.rect.width + 100;
        // A HighlightMinWidth of zero or less turns the floor off; e.g. text width 40 with a
        // minimum of 180 gives 180 instead of 140.
        if (HighlightMinWidth > 0 && width < HighlightMinWidth)
		    width = HighlightMinWidth;
		SelectedItemHighlight.DOSizeDelta(new Vector2(width, SelectedItemHighlight.sizeDelta.y), 0.2f);
	}
}
