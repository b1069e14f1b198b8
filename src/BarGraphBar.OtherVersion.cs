/*
 * A single graph bar whose height is set as a fraction of its parent, either at once or through a
 * short coroutine that grows the height from its old value to its new one. Colour and current
 * height can be set or read directly.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class BarGraphBar : MonoBehaviour
{
    #region Inspector
    /// <summary>
    /// Reference to bar image component
    /// </summary>
    [SerializeField]
    protected Image barImage = null;
    #endregion


    #region MonoBehaviour methods
    protected virtual void Awake()
    {
        if (barImage == null)
        {
            Debug.LogWarning("SongStatisticsBar barImage not linked on inspector");
        }
    }
    #endregion


    #region Public Interface
    /// <summary>
    /// [0, 1] value of the bar height (percent of total view space)
    /// </summary>
    public void SetBarValue(float Value, bool Animate = true)
    {
        // A zero value hides the image, and neither branch below runs for it, so the bar keeps its
        // old size.
        barImage.enabled = Value > 0;

        // Coroutines cannot start on an inactive object, so in that case the bar is sized at once.
        if (!Animate || !gameObject.activeInHierarchy)
        {
            barImage.rectTransform.SetSizeYPercent(Value);
        }

        else if (Value > 0)
        {
            // The final size is set only to measure its height; the old size is then put back so
            // the coroutine animates from it.
            float prevHeight = barImage.rectTransform.rect.height;
            Vector2 prevSize = barImage.rectTransform.sizeDelta;
            barImage.rectTransform.SetSizeYPercent(Value);
            float nextHeight = barImage.rectTransform.rect.height;
            barImage.rectTransform.sizeDelta = prevSize;
            StartCoroutine(this.ScrollRoutine(prevHeight, nextHeight));
        }
    }

    /// <summary>
    /// Method for setting the graph bar color
    /// </summary>
    public void SetBarColor(Color color)
    {
        barImage.color = color;
    }

    /// <summary>
    /// Gets the bar current height
    /// </summary>
    public float GetBarHeight()
    {
        return barImage.rectTransform.GetHeight();
    }
    #endregion


    #region Helper Routines
    protected virtual IEnumerator ScrollRoutine(float prevValue, float nextValue)
    {
        float animate = 0;

        float scaleWidth = barImage.rectTransform.rect.width;

        yield return null;

        while (animate < 1)
        {
            // At four per second the animation takes about a quarter second; the yield above skips
            // the first frame.
            animate += (Time.smoothDeltaTime * 4);

            animate = Mathf.Clamp(animate, 0, 1);

            var nextY = Mathf.Lerp(prevValue, nextValue, animate);

                   
            barImage.rectTransform.sizeDelta = new Vector2(scaleWidth, nextY);
                       
            yield return null;
        }
    }
    #endregion
}
