/*
 * Shows one end of the voice range: a pitch label, a note label, two indicator images and a check
 * mark. It also keeps the marker's local position, which callers read as TargetPosition. Reset and
 * Succeeded both touch indicator images [0] and [1], so at least two must be assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class VoiceRangeLimit : MonoBehaviour
{
    public static readonly Color SuccessColor = new Color(0.54f, 0.8f, 0.08f);
    public static readonly Color DisabledColor = new Color(0.294f, 0.302f, 0.321f);

    [SerializeField]
    private RectTransform targetRectTransform;
    [SerializeField]
    private Text pitchLabel;
    [SerializeField]
    private Text noteLabel;
    [SerializeField]
    private Image[] rangeIndicatorImages;
    [SerializeField]
    private RectTransform check;

    /// <summary>
    /// Cached in Awake and refreshed by SetPosition.
    /// </summary>
    private Vector3 position;

    private void Awake()
    {
        position = GetComponent<RectTransform>().localPosition;
    }

    /// <summary>
    /// An empty string keeps the previous note text.
    /// </summary>
    public string NoteLabel { set { if (value.Length > 0) { noteLabel.text = value; } } }
    public string PitchLabel { set { pitchLabel.text = value; } }

    public Vector3 TargetPosition { get { return position; } }
    public Vector3 IndicatorPosition { get { return targetRectTransform.position; } }

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
        // Takes a world position and stores the local position that results from it.
        this.position = GetComponent<RectTransform>().localPosition;
    }

    public void Reset(bool active)
    {
        // Starts the check at 2.5x scale so that Succeeded can shrink it to 1 over one second.
        check.localScale = Vector3.one * 2.5f;
        check.gameObject.SetActive(false);
        noteLabel.gameObject.SetActive(false);
        rangeIndicatorImages[0].color = Color.black;
        rangeIndicatorImages[1].color = active ? Color.white : DisabledColor;
        pitchLabel.color = active ? Color.white : DisabledColor;
    }

    public void Succeeded(Action callback)
    {
        foreach (var item in rangeIndicatorImages)
        {
            item.color = SuccessColor;
        }
        check.gameObject.SetActive(true);
        // The note label appears and the callback runs only once the scale tween completes.
        check.DOScale(Vector3.one, 1f).OnComplete(() =>
        {
            noteLabel.gameObject.SetActive(true);
            callback();
        });
    }

    public void DisableIndicator()
    {
        foreach (var item in rangeIndicatorImages)
        {
            item.color = DisabledColor;
        }
    }

    public void EnableIndicator()
    {
        pitchLabel.color = Color.white;
        // Only the second image is recoloured; the first keeps its current colour.
        rangeIndicatorImages[1].color = Color.white;
    }
}
