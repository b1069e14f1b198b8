using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress bar with a label, colorable images and an optional check mark shown when complete.
/// </summary>
[RequireComponent(typeof(Slider))]
public class GenericProgressBar : MonoBehaviour
{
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
    /// Slider value of 0 - 1. Changing the value will update the bar and drawing order.
    /// If progress is 0, the slider fill will be hidden, so that it does not display at all.
    /// Values > 0 and < minFillThreshold will then be mapped to the threshold.
    /// </summary>
    public float Progress
    {
        get
        {
            return this.progress;
        }
        set
        {
            // The check compares the unclamped value against the stored, clamped progress.
            if (this.progress == value)
            {
                return;
            }

            this.progress = Mathf.Clamp01(value);
            // Any nonzero progress is raised to the threshold, so it stays visible. With a
            // threshold of 0.1, a progress of 0.03 draws as 0.1, and 0 stays 0.
            this.slider.value = (this.progress > 0) ? Mathf.Max(this.minFillThreshold, this.progress) : 0;

            // Hide the frame when done, to make the check mark visible.
            this.Frame.enabled = this.progress < 1;

            // Only show if this style and done.
            this.Checkmark.SetActive(SupportsCheckmark && this.progress >= 1);
        }
    }

    public float Opacity
    {
        set
        {
            value = Mathf.Clamp01(value);
            // The frame scales the base opacity given to Initialize. For example, a base of 0.5
            // and Opacity 0.6 gives the frame 0.3 and the colored images 0.6.
            this.Frame.SetOpacity(frameBaseOpacity * value);

            foreach (var graphic in this.ImagesToColor)
            {
                graphic.SetOpacity(value);
            }
        }
    }

    public bool SupportsCheckmark { get; set; }

    /// <summary>
    /// Set some values that needed an enabled Object. Progress setter calls were not reliable because of that.
    /// </summary>
    public void Initialize(string label, Color imageColor, Color labelColor, float progress, float opacity = 1.0f, bool supportsCheckmark = true)
    {
        Label.text = label;
        Label.color = labelColor;
        frameBaseOpacity = opacity;
        SupportsCheckmark = supportsCheckmark;

        foreach (var image in this.ImagesToColor)
        {
            image.color = imageColor;
        }

        Frame.SetOpacity(opacity);

        // Progress is applied at the end of the next frame, once layout has sized the rects that
        // the threshold is measured from.
        Observable
            .TimerFrame(1, FrameCountType.EndOfFrame)
            .Subscribe(_ => PostInitialize(progress))
            .AddTo(this);
    }

    private void Awake()
    {
        // The Progress setter uses the slider, so it must be fetched before any progress is set.
        this.slider = this.GetComponent<Slider>();
    }

    /// <summary>
    /// Runs one frame after Initialize. For example, a fill 20 high in a bar 200 wide gives a
    /// threshold of 0.1.
    /// </summary>
    private void PostInitialize(float progress)
    {
        // Get the (abs) proportion of diameter to width, so that the circular fill starts where it was drawn.
        this.minFillThreshold = this.Fill.rectTransform.rect.height / this.GetComponent<RectTransform>().rect.width;

        // The threshold is computed first because the setter reads it.
        this.Progress = progress;
    }
}
