/*
 * Slider-based progress bar whose images share one tint. It clamps progress to 0..1, keeps any
 * nonzero progress visibly filled, and shows a checkmark when progress is full. Initialize sets
 * colors right away. The minimum fill and the start progress are applied one frame later at end of
 * frame, once RectTransform sizes are known. Before that, SetProgress uses a minimum fill of 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Slider))]
public class GenericProgressBar : MonoBehaviour
{
    private const float MinLabelPadding = 10f;

    public Image Frame;
    public Image Fill;
    public Text Label;
    public GameObject Checkmark;

    public Image[] ImagesToColor;

    private Slider slider;
    private float frameBaseOpacity;

    private float minFillThreshold;

    private float progress;

    /// <summary>
    /// Holds the clamped value last passed to SetProgress, not the slider's possibly raised value.
    /// </summary>
    public float Progress { get { return progress; } }

    /// <summary>
    /// Write-only. The input is clamped, then the frame's base opacity is scaled by it: base 0.25
    /// at 0.5 gives 0.125. The tinted images use the value directly.
    /// </summary>
    public float Opacity
    {
        set
        {
            value = Mathf.Clamp01(value);
            Frame.SetImageOpacity(frameBaseOpacity * value);
            foreach (var image in ImagesToColor)
            {
                image.SetImageOpacity(value);
            }
        }
    }

    public bool SupportsCheckmark { get; set; }

    public void Initialize(string label, Color color, float startProgress = 0, bool supportsCheckmark = true)
    {
        Initialize(label, color, Color.white, startProgress, 0.25f, supportsCheckmark);
    }

    public void Initialize(string label, Color color, Color labelColor, float startProgress, float frameOpacity = 0.25f, bool supportsCheckmark = true)
    {
        Label.text = label;
        Label.color = labelColor;
        frameBaseOpacity = frameOpacity;
        SupportsCheckmark = supportsCheckmark;
        foreach (var image in ImagesToColor)
        {
            image.color = color;
        }
        Frame.SetImageOpacity(frameOpacity);

        // Delays the first layout-dependent step by one frame. AddTo disposes the timer along with
        // this component.
        Observable.TimerFrame(1, FrameCountType.EndOfFrame).Subscribe(_ =>
        {
            PostInitialize(startProgress);
        }).AddTo(this);
    }

    public void SetProgress(float value)
    {
        progress = Mathf.Clamp01(value);
        // Zero stays empty. Any other value is raised to at least minFillThreshold; with a
        // threshold of 0.1, progress 0.03 shows 0.1.
        slider.value = progress > 0f ? Mathf.Max(minFillThreshold, progress) : 0f;
        // At full progress the frame is hidden and, if SupportsCheckmark is set, the checkmark is
        // shown.
        Frame.enabled = progress < 1f;
        Checkmark.SetActive(SupportsCheckmark && progress >= 1f);
    }

    private void Awake()
    {
        slider = GetComponent<Slider>();
    }

    private void PostInitialize(float startProgress)
    {
        // Fill height divided by bar width: a 20-high fill on a 200-wide bar gives 0.1, so the
        // smallest visible fill is as wide as the fill is tall.
        minFillThreshold = Fill.rectTransform.rect.height / GetComponent<RectTransform>().rect.width;
        SetProgress(startProgress);
    }
}
