/*
 * Recolours the Note image with pick colour 2 each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class FingerColorsPopupColorChanger : MonoBehaviour
{
    public Image Note;

    void OnEnable()
    {
        Note.color = Pick.GetPickColor(2);
    }
}
