using UnityEngine;

/// <summary>
/// The rectangle dragged over the tab editor to select events. It spans from the drag's start to
/// where the pointer is now (either way); when the drag ends, the editor selects the events under it.
/// </summary>
public class MarqueeSelection : MonoBehaviour
{
    /// <summary>Spans the given marquee from origin to current (both in the tab's root coordinates); a point left of
    /// or below the origin extends it left or down.</summary>
    public void ResizeMarquee(MarqueeSelection marquee, Vector2 origin, Vector2 current)
    {
        var size = current - origin;
        var rect = marquee.GetComponent<RectTransform>();
        rect.pivot = Vector2.zero;
        rect.localPosition = new Vector3(origin.x + Mathf.Min(0f, size.x), origin.y + Mathf.Min(0f, size.y));
        rect.sizeDelta = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y));
    }

    public void HandleMarqueeDragEnd()
    {
        TabEditorCanvas.Instance.HandleMarqueeSelection(GetComponent<RectTransform>());
    }

    public void SetMarqueeActive(bool active)
    {
        gameObject.SetActive(active);
    }

    /// <summary>Removes the marquee; its owner forgets it.</summary>
    public void ClearMarquee()
    {
        Destroy(gameObject);
    }
}
