using UnityEngine;

/// <summary>
/// Colours of the sheet-music notation that do not depend on the finger palette. A note being
/// played fills from its finger colour to the highlight colour (NotationGraphic).
/// </summary>
public static class NotationColors
{
    private static readonly Color HighlightColor = Color.white;

    public static Color GetHighlightColor()
    {
        return HighlightColor;
    }
}
