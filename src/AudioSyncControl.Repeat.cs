/*
 * A labelled control whose colour changes fade in over 0.2 seconds. Read-only mode disables its
 * Button and ButtonAnimator and hides the underline image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AudioSyncControl : MonoBehaviour
{
    public string Label
    {
        set => labelText.text = value;
    }

    public bool IsActive
    {
        get => gameObject.activeSelf;
        set => gameObject.SetActive(value);
    }
    
    public Color Color
    {
        set
        {
            labelText.DOColor(value, TextHighlightDelay);
            // When read-only, the underline is hidden, so only the text is recoloured.
            if (!isReadOnly)
            {
                labelUnderlineImage.DOColor(value, TextHighlightDelay);
            }
        }
    }

    public bool IsReadOnly
    {
        get => isReadOnly;
        set
        {
            isReadOnly = value;
            // Disabling the Button and the ButtonAnimator together leaves no click response and no
            // press animation.
            GetComponent<Button>().interactable = !isReadOnly;
            GetComponent<ButtonAnimator>().enabled = !isReadOnly;
            labelUnderlineImage.gameObject.SetActive(!isReadOnly);
        }
    }

    [SerializeField] private Text labelText;
    [SerializeField] private Image labelUnderlineImage;
    private bool isReadOnly;
    private const float TextHighlightDelay = 0.2f;
}
