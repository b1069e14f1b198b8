/*
 * A bar whose height is a fraction of the height set in the editor and read once in Awake.
 * SetBarValue sets that height at once or animates it from the current height.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MinigamesBarGraph : MonoBehaviour
{
    public Image BarImage;

    private float barMaxheight;

    public void SetBarValue(float value, bool scrollValue = true)
    {
        BarImage.enabled = value > 0;
        if (scrollValue == false)
        {
            UIRectTransformUtility.SetSizeDeltaY(BarImage.rectTransform, value * this.barMaxheight);
        }
        else
        if (value > 0)
        {
            // With scrolling on, a value of 0 or less only hides the bar and leaves its height
            // unchanged.
            StartCoroutine(ScrollRoutine(BarImage.rectTransform.rect.height, value * this.barMaxheight));
        }
    }

    public void Awake()
    {
        barMaxheight = UIRectTransformUtility.GetSizeDeltaY(BarImage.rectTransform);
    }

    private IEnumerator ScrollRoutine(float barHeight, float targetValue)
    {
        float t = 0;
        float barWidth = BarImage.rectTransform.rect.width;
        yield return null;
        while (t < 1.0f)
        {
            // Each frame moves a growing fraction t of the remaining gap, so the routine ends
            // after about one second of frames.
            t += Time.smoothDeltaTime;
            barHeight = Mathf.Lerp(barHeight, targetValue, t);
            BarImage.rectTransform.sizeDelta = new Vector2(barWidth, barHeight);
            yield return null;
        }
    }
}
