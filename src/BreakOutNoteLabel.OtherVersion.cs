/*
 * Holds one note label's text and RectTransform, letting callers set its note name, vertical
 * anchored position and text colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class BreakOutNoteLabel : MonoBehaviour
{
    public RectTransform RectTransform;
    public Text Text;

    public void SetNoteName(string noteName)
    {
        Text.text = noteName;
    }

    public void SetPosition(float y)
    {
        UIRectTransformUtility.SetAnchoredPositionY(RectTransform, y);
    }

    public void SetTextColor(Color color)
    {
        Text.color = color;
    }
}
