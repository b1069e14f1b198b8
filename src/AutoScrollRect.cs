/*
 * Scroll view whose content drifts upward at 50 units per second, scaled by smoothed frame time,
 * whenever no pointer is held down on it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AutoScrollRect : ScrollRect, IPointerDownHandler, IPointerUpHandler {

    private const float Speed = 50f;

    /// <summary>
    /// Count of pointers currently pressed; auto-scrolling resumes only once every press has been
    /// released and this is back to zero.
    /// </summary>
    private int dragged = 0;

    private void Update()
    {
        if (this.dragged == 0)
        {
            this.content.anchoredPosition = new Vector2(this.content.anchoredPosition.x, this.content.anchoredPosition.y + AutoScrollRect.Speed * Time.smoothDeltaTime);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        this.dragged += 1;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        this.dragged -= 1;
    }
}
