/*
 * Sets a toolbar button's look through write-only properties: showing or hiding its highlight
 * object, tinting the Image on that highlight, and tinting its icon graphic.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditorTopBarButton : MonoBehaviour
{
    [SerializeField]
    private GameObject highlight;
    [SerializeField]
    private Graphic icon;

    public bool IsHighlighted
    {
        set
        {
            highlight.SetActive(value);
        }
    }

    public Color Color
    {
        set
        {
            // The Image is looked up on each assignment.
            Image buttonHighlight = highlight.GetComponent<Image>();
            buttonHighlight.color = value;
        }
    }

    public Color IconColor
    {
        set
        {
            icon.color = value;
        }
    }
}
