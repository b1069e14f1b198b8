using UnityEngine;

/// <summary>
/// Sets a rectangle's scale and turn from one value, as the sound check mark's wiggle does: a
/// uniform scale in the UI plane, and a turn in degrees about the axis facing the viewer.
/// </summary>
public static class MathExtended
{
    public static void ScaleRectTransform(RectTransform rectTransform, float scale)
    {
        rectTransform.localScale = new Vector3(scale, scale, 1f);
    }

    public static void RotateRectTransform(RectTransform rectTransform, float degrees)
    {
        rectTransform.localEulerAngles = new Vector3(0f, 0f, degrees);
    }
}
