/*
 * Shows one chord cell in the chart. A click plays a sound and asks the owning page to seek to
 * this cell's measure and beat. StartFlashAnimation makes Update fade the background from a
 * whitened tint back to its original colour over one second.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChordChartItem : MonoBehaviour, IPointerClickHandler
{
    private const float FlashDuration = 1;
    private const float FlashBrightness = 0.6f;

    private Color originalColor;
    private float flashTimeLeft;

    [SerializeField] private Image background;
    [SerializeField] private Image highlight;
    [SerializeField] private Text text;

    private int measure;
    private int beat;

    private Color flashColor = Color.white;

    public string ChordName { get; private set; }

    public ChordChartPattern ParentPattern { get; private set; }

    public void Populate(string chord, Color color, ChordChartPattern parent, int measure, int beat, bool showText)
    {
        ChordName = chord;
        background.color = color;
        originalColor = color;
        ParentPattern = parent;
        this.measure = measure;
        this.beat = beat;

        // Blank labels let consecutive cells of the same chord read as one block while still
        // keeping the chord name.
        text.text = showText ? chord : string.Empty;

        highlight.enabled = false;
    }

    public void ShowHighlight(bool value)
    {
        highlight.enabled = value;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1, false);
        ParentPattern.ParentPart.MenuPage.SeekToPosition(measure, beat, this);
    }

    private void Update()
    {
        if (flashTimeLeft <= 0)
        {
            return;
        }

        // The blend weight starts at 0.6 (FlashBrightness × 1) and falls linearly. With 0.5 s left
        // it is 0.3.
        background.color = Color.Lerp(originalColor, flashColor, FlashBrightness * flashTimeLeft / FlashDuration);
        flashTimeLeft -= Time.smoothDeltaTime;

        // Reset to normal color
        if (flashTimeLeft <= 0)
        {
            // Setting the exact colour removes any tint left by the last partial step.
            background.color = originalColor;
        }
    }

    public void StartFlashAnimation()
    {
        flashTimeLeft = FlashDuration;
    }
}
