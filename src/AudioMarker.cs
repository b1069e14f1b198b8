using UnityEngine;
using UnityEngine.UI;

public class AudioMarker : MonoBehaviour
{
    [SerializeField] Image markerImage;
    [SerializeField] Text label;

    public int OnsetTick;			//	audio start of marker segment in ticks
    public int DurationTicks;		//	duration of marker segment in ticks

    public bool IsDebugMarker { get; set; }

    // For code guide: 'anchoredPosition' of the marker.
    public Vector2 AnchoredPosition
    {
        // Each read and write goes straight to the RectTransform; no position is kept on the
        // marker itself.
        get { return GetComponent<RectTransform>().anchoredPosition; }

        // For code guide: Sets an updated 'anchoredPosition' for the marker.
        set { GetComponent<RectTransform>().anchoredPosition = value; }
    }

    // For code guide: 'Label' of the marker.
    public string Label
    {
        set { label.text = value; }
    }

    // For code guide: 'Color' of the marker.
    public Color Color
    {
        // Image and label are tinted together, so they always share one color.
        set
        {
            markerImage.color = value;
            label.color = value;
        }
    }
}
