/*
 * Wraps a fill image and its rect, setting fill progress and width; Reset clears the fill to zero
 * through SetProgress.
 */
using UnityEngine;
using UnityEngine.UI;

public class LyricsPhraseProgressBar : MonoBehaviour
{

    [SerializeField]
    private Image bar;

    [SerializeField]
    private RectTransform rectTransform;

    public void Reset()
    {
        SetProgress(0);
    }

    public void SetProgress(float progress)
    {
        bar.fillAmount = progress;
    }

    public void SetWidth(float width)
    {
        rectTransform.SetSizeDeltaX(width);
    }
}
