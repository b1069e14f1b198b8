using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress indicator consists of a progress bar with text under and percent complete to the left or right
/// depending on the custom required.
/// </summary>
public class GenericProgressIndicator : MonoBehaviour
{
    public Text ProgressText;
    public Slider ProgressSlider;

    public void SetProgressPercentage(float progress)
    {
        // The cast truncates, so 0.999 shows as 99%.
        ProgressText.text = (int)(progress * 100) + "%";
        ProgressSlider.value = progress;
    }

    public void SetProgressXOfY(int x, int y)
    {
        ProgressText.text = x + " of " + y;
        // This is float division: a y of 0 does not throw but yields infinity or NaN.
        ProgressSlider.value = (float)x / (float)y;
    }
}
