/*
 * A graph scale mark whose text label and anchored position are set through properties; the
 * single-axis setters change one coordinate and keep the other.
 */
using UnityEngine;
using UnityEngine.UI;

public class BarGraphScaleMark : GraphComponent
{
    [SerializeField] private Text label;

    public string Label
    {
        get { return label.text; }
        set { label.text = value; }
    }

    public Vector2 Position
    {
        get { return RectTransform.anchoredPosition; }
        set { RectTransform.anchoredPosition = value; }
    }
    
    public float AnchoredPositionY
    {
        get { return Position.y; }
        set { Position = new Vector2(Position.x, value); }
    }
    
    public float AnchoredPositionX
    {
        get { return Position.x; }
        set { Position = new Vector2(value, Position.y); }
    }
}
