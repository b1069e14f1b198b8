/*
 * An option in a sliding selector. It exposes its serialized index, its RectTransform for the
 * slider to move onto, and a write-only Color that tints every listed graphic.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// GenericSlidingSelectorOption component goes to the prefab option.
/// </summary>
public class GenericSlidingSelectorOption : Selectable
{
	[SerializeField]
	private int index;
	[SerializeField]
	private Graphic[] graphicsToColor;

    public RectTransform RectTransform {
        get { return this.transform as RectTransform; }
    }

    public int Index {
        get { return this.index; }
    }

    public Color Color {
        set {
            foreach (var graphic in this.graphicsToColor) {
                graphic.color = value;
            }
        }
    }
}
