/*
 * Switches an input between its starting colors and an error look; the fill and border colors
 * captured in Awake are what Default restores, so SetStyle needs Awake to have run.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputDecorator : MonoBehaviour
{
    public Image Border;
    public Image Fill { get; private set; }
    public DecorationStyle Style { get; private set; }

    private Color[] defaultColors;

    public enum DecorationStyle
    {
        Default,
        Error
    }

    private void Awake()
    {
        Fill = GetComponent<Image>();
        defaultColors = new[] { Fill.color, Border.color };
    }

    public void SetStyle(DecorationStyle style)
    {
        switch (style)
        {
            case DecorationStyle.Default:
                Fill.color = defaultColors[0];
                Border.color = defaultColors[1];
                break;
            case DecorationStyle.Error:
                // Error changes only the border, and the fill keeps whatever color it had.
                Border.color = Colors.Red;
                break;
        }
        Style = style;
    }
}
