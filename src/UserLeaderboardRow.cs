/*
 * Keeps the current user's row floating over the list: each frame it follows the spacer passed to
 * Track, clamped to the viewport's vertical span.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserLeaderboardRow : SongLeaderboardRow
{
    public RectTransform ViewportTransform;
    public RectTransform ContentTransform;

    private RectTransform rectTransform;
    private RectTransform trackedTransform;

    private float minPositionY;
    private float maxPositionY;

    protected override void Awake()
    {
        base.Awake();
        rectTransform = transform as RectTransform;
    }

    public void Track(GameObject other)
    {
        // For a viewport 600 tall and a row 100 tall, min is 50-600 = -550 and max is -50.
        minPositionY = rectTransform.sizeDelta.y / 2 - ViewportTransform.rect.height;
        maxPositionY = -rectTransform.sizeDelta.y / 2;
        trackedTransform = other.transform as RectTransform;
    }

    void Update()
    {
        // Update relies on Track having run first, since trackedTransform is set only there.
        var y = Mathf.Clamp(ContentTransform.anchoredPosition.y + trackedTransform.anchoredPosition.y, minPositionY, maxPositionY);
        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y);
    }
}
