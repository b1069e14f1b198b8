/*
 * Caches its RectTransform and CanvasGroup in Awake so the menu page can move and fade the popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShieldVoiceTrainerResultIndicator : MonoBehaviour
{
    public Text TitleLabel;
    public Text SubtitleLabel;

    public RectTransform RectTransform { get; private set; }
    public CanvasGroup CanvasGroup { get; private set; }

    private void Awake()
    {
        RectTransform = transform as RectTransform;
        CanvasGroup = GetComponent<CanvasGroup>();
    }
}
