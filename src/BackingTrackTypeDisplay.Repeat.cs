/*
 * Shows one of three badge images for a backing track's source and sizes an optional layout
 * element to the shown badge's width. Awake starts it in the audio-file state. Callers then pick a
 * state by link type, or switch to the member badge by owner.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackingTrackTypeDisplay : MonoBehaviour
{
    [SerializeField] private Image audioImage;
    [SerializeField] private Image youTubeImage;
    [SerializeField] private Image privarenImage;
    [SerializeField] private LayoutElement layoutElement;

    protected void Awake()
    {
        SetImageTypeByAudioLink(AudioLink.LinkType.CompressedAudioFile);
    }

    /// <summary>
    /// Only a true argument changes anything. False leaves whichever badge SetImageTypeByAudioLink
    /// last showed, so calling this after it lets the member badge win.
    /// </summary>
    public void SetImageTypeBySongOwner(bool isPrivarenMember)
    {
        if (isPrivarenMember)
        {
            privarenImage.gameObject.SetActive(true);
            audioImage.gameObject.SetActive(false);
            youTubeImage.gameObject.SetActive(false);
        }
    }

    public void SetImageTypeByAudioLink(AudioLink.LinkType bacAudioOwnerType)
    {
        switch (bacAudioOwnerType)
        {
            case AudioLink.LinkType.YouTube:
                audioImage.gameObject.SetActive(false);
                youTubeImage.gameObject.SetActive(true);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    layoutElement.minWidth = (youTubeImage.transform as RectTransform).sizeDelta.x;
                }
                break;
            case AudioLink.LinkType.CompressedAudioFile:
            case AudioLink.LinkType.SoundCloud:
                audioImage.gameObject.SetActive(true);
                youTubeImage.gameObject.SetActive(false);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    layoutElement.minWidth = (audioImage.transform as RectTransform).sizeDelta.x;
                }
                break;
            // Any other link type hides all three badges but still reserves the audio badge's
            // width.
            default:
                audioImage.gameObject.SetActive(false);
                youTubeImage.gameObject.SetActive(false);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    layoutElement.minWidth = (audioImage.transform as RectTransform).sizeDelta.x;
                }
                break;
        }
    }
}
