/*
 * A pause-menu mode button that holds guitar and piano notation values and tints its icon and
 * label together, skipping whichever is unassigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuModeButton : MonoBehaviour
{
    public Image ModeIcon;
    public Text ModeTextfield;

    public NotationManager.GuitarNotation GuitarNotation;
    public NotationManager.PianoNotation PianoNotation;

    public void SetElementsColor(Color32 color)
    {
        if (ModeIcon != null)
            ModeIcon.color = color;

        if (ModeTextfield != null)
            ModeTextfield.color = color;
    }
}
