/*
 * A bar whose height is a fraction of its starting height, set at once or grown over frames by a
 * coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MinigamesBarGraph : MonoBehaviour
{
    public Image BarImage;
    private float barMaxheight;

    public void SetBarValue(float value, bool resize = true)
    {
        // A value of 0 or less hides the image, and when animating it also starts no coroutine, so
        // the old height stays.
        BarImage.enabled = value > 0;
        if (!resize)
        {
            BarImage.rectTransform.SetSizeDeltaY(value * barMaxheight);
        }
        else if (value > 0)
        {
            StartCoroutine(ScrollRoutine(BarImage.rectTransform.rect.height, value * barMaxheight));
        }
    }

    public void Awake()
    {
        // Full height is the Y size read in Awake, so 0.5 on a 200-unit bar targets 100.
        barMaxheight = BarImage.rectTransform.GetSizeDeltaY();
    }

    private IEnumerator ScrollRoutine(float startHeight, float targetHeight)
    {
        float t = 0;
        float curWidth = BarImage.rectTransform.rect.width;

        while (t < 1.0f)
        {
            t += Time.smoothDeltaTime;
            startHeight = Mathf.Lerp(startHeight, targetHeight, t);
            BarImage.rectTransform.sizeDelta = new Vector2(curWidth, startHeight);
            yield return null;
        }
    }
}
