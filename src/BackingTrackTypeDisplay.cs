/*
 * Shows one of three icons for a song's audio source: the audio-file icon, the YouTube icon, or
 * the image used for offered songs. It can also set a layout minimum width to the shown icon's
 * width. Awake starts it in the audio-file state.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackingTrackTypeDisplay : MonoBehaviour
{
    [SerializeField]
    private Image audioImage;

    [SerializeField]
    private Image youTubeImage;

    [SerializeField]
    private Image privarenImage;

    [SerializeField]
    private LayoutElement layoutElement;

    protected void Awake()
    {
        SetImageTypeByAudioLink(SongAudioLink.AudioLinkType.CompressedAudioFile);
    }

    /// <summary>
    /// Only true changes anything, showing the offered-song image and hiding the others; false
    /// keeps the current state, so the link-type method is what resets it.
    /// </summary>
    public void SetImageTypeBySongOwner(bool isOfferedSong)
    {
        if (isOfferedSong)
        {
            privarenImage.gameObject.SetActive(true);
            audioImage.gameObject.SetActive(false);
            youTubeImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// SoundCloud shares the audio-file icon; any unlisted type hides all three but still takes the
    /// audio icon's width as the minimum.
    /// </summary>
    public void SetImageTypeByAudioLink(SongAudioLink.AudioLinkType audioUrlType)
    {
        switch (audioUrlType)
        {
            case SongAudioLink.AudioLinkType.YouTube:
                audioImage.gameObject.SetActive(false);
                youTubeImage.gameObject.SetActive(true);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    // The minimum width comes from sizeDelta.x of the shown icon's RectTransform,
                    // so the layout reserves that icon's width.
                    layoutElement.minWidth = ((RectTransform)youTubeImage.transform).sizeDelta.x;
                }
                break;
            case SongAudioLink.AudioLinkType.CompressedAudioFile:
            case SongAudioLink.AudioLinkType.SoundCloud:
                audioImage.gameObject.SetActive(true);
                youTubeImage.gameObject.SetActive(false);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    layoutElement.minWidth = ((RectTransform)audioImage.transform).sizeDelta.x;
                }
                break;
            default:
                audioImage.gameObject.SetActive(false);
                youTubeImage.gameObject.SetActive(false);
                privarenImage.gameObject.SetActive(false);
                if (layoutElement != null)
                {
                    layoutElement.minWidth = ((RectTransform)audioImage.transform).sizeDelta.x;
                }
                break;
        }
    }
}
