/*
 * Displays one limit of the vocal range: a pitch label, a note label, two indicator images and an
 * animated check mark. It can be reset to an active or inactive look, or shown as succeeded with a
 * tween. Its position at Awake is kept as the target for other code to read.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The script for a vocal range limit visualization in the menu.
/// </summary>
public class VoiceRangeLimit : MonoBehaviour
{
    public static readonly Color SuccessColor = new Color(0.54f, 0.8f, 0.08f);
    public static readonly Color DisabledColor = new Color(0.294f, 0.302f, 0.321f);

    public string NoteLabel
    {
        set
        {
            noteLabel.text = value;
        }
    }

    public string PitchLabel
    {
        set
        {
            pitchLabel.text = value;
        }
    }

    public Vector3 TargetPosition
    {
        get
        {
            // This is the local position cached in Awake and is not updated afterwards.
            return position;
        }
    }

    public Vector3 IndicatorPosition
    {
        get
        {
            // A world-space position, unlike the local TargetPosition.
            return targetRectTransform.position;
        }
    }

    [SerializeField]
    private RectTransform targetRectTransform = null;

    [SerializeField]
    private Text pitchLabel = null;

    [SerializeField]
    private Text noteLabel = null;

    [SerializeField]
    private Image[] rangeIndicatorImages = null;

    [SerializeField]
    private RectTransform check = null;

    private Vector3 position;

    private void Awake()
    {
        position = GetComponent<RectTransform>().localPosition;
    }

    public void Reset(bool isActive)
    {
        // The check is enlarged here so that Succeeded can shrink it back to normal size. Reset
        // needs at least two indicator images.
        check.localScale = Vector3.one * 2.5f;
        check.gameObject.SetActive(false);
        noteLabel.gameObject.SetActive(false);

        rangeIndicatorImages[0].color = Color.black;
        rangeIndicatorImages[1].color = isActive ? Color.white : DisabledColor;
        pitchLabel.color = isActive ? Color.white : DisabledColor;
    }

    public void Succeeded(System.Action onComplete)
    {
        for (int i = 0; i < rangeIndicatorImages.Length; i ++)
            rangeIndicatorImages[i].color = SuccessColor;
        check.gameObject.SetActive(true);

        // The check scales down to 1 over one second, and only then is the note label shown.
        // onComplete is called without a null check.
        check.DOScale(Vector3.one, 1.0f)
            .OnComplete(() => {
                noteLabel.gameObject.SetActive(true);
                onComplete();
            });
    }

    public void DisableIndicator()
    {
        for (int i = 0; i < rangeIndicatorImages.Length; i ++)
            rangeIndicatorImages[i].color = DisabledColor;
    }

    public void EnableIndicator()
    {
		// Only the second indicator image and the pitch label are re-enabled; the first image
		// keeps its current color.
		pitchLabel.color = Color.white;
        rangeIndicatorImages[1].color = Color.white;
    }
}
