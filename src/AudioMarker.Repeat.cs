/*
 * A UI marker whose position, label text and tint are set through its RectTransform, Image and
 * Text, and which also holds public onset and duration tick values.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioMarker : MonoBehaviour
{
    public bool IsDebugMarker { get; set; }
    public Vector2 AnchoredPosition
    {
        get => GetComponent<RectTransform>().anchoredPosition;
        set => GetComponent<RectTransform>().anchoredPosition = value;
    }

    public string Label
    {
        set => label.text = value;
    }

    public Color Color
    {
        set
        {
            // One colour tints both the marker image and its label, so the two always match.
            markerImage.color = value;
            label.color = value;
        }
    }
    
    [SerializeField] private Image markerImage;
    [SerializeField] private Text label;
    public int OnsetTick;
    public int DurationTicks;
}
