/*
 * Shows a status message on a label and starts it pulsing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StatusTextBox : MonoBehaviour
{
    private const float BlinkAlpha = 0.7f;
    private const float BlinkTime = 0.8f;

    [SerializeField]
    private Text label;

    public void SetText(string text)
    {
        label.text = text;
        // Fades to 0.7 alpha over 0.8 s and back; -1 loops repeats indefinitely.
        label.DOFade(BlinkAlpha, BlinkTime).SetLoops(-1, LoopType.Yoyo);
    }
}
