/*
 * Shows progress on a slider with a label, given either as a fraction shown as a truncated
 * percentage or as an x-of-y count.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericProgressIndicator : MonoBehaviour
{
    public Text ProgressText;
    public Slider ProgressSlider;

    public void SetProgressPercentage(float progress)
    {
        // The cast truncates, so 0.567 shows "56%".
        ProgressText.text = (int)(progress * 100f) + "%";
        ProgressSlider.value = progress;
    }

    public void SetProgressXOfY(int x, int y)
    {
        ProgressText.text = x + " of " + y;
        // The float division gives a fraction, so 3 of 4 sets 0.75.
        ProgressSlider.value = (float)x / (float)y;
    }
}
