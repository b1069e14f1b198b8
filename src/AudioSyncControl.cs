/*
 * Wraps a labelled button with an underline and exposes its label, visibility, a tweened highlight
 * colour and a read-only mode. Read-only disables the Button and ButtonAnimator and hides the
 * underline, and while it holds, Color tweens only the label text.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AudioSyncControl : MonoBehaviour
{
    private const float TextHighlightDelay = 0.2f;

    [SerializeField] Text labelText;
    [SerializeField] Image labelUnderlineImage;

    private bool isReadOnly;

    public string Label // for code guide: Label public string
    {
        set { labelText.text = value; }
    }

    public bool IsActive // for code guide: IsActive bool
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    public Color Color // for code guide: Color Color
    {
        set
        {
            // The colour fades in over TextHighlightDelay, 0.2 s, rather than switching at once.
            labelText.DOColor(value, TextHighlightDelay);
            if (!isReadOnly) labelUnderlineImage.DOColor(value, TextHighlightDelay);
        }
    }

    public bool IsReadOnly // for code guide: IsReadOnly bool
    {
        get { return isReadOnly; }
        set
        {
            isReadOnly = value;
            GetComponent<Button>().interactable = !isReadOnly;
            GetComponent<ButtonAnimator>().enabled = !isReadOnly;
            labelUnderlineImage.gameObject.SetActive(!isReadOnly);
        }
    }
}
