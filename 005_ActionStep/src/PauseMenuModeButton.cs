using JSIcHSB;
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuModeButton : MonoBehaviour
{
    public Image ModeIcon;
    public Text ModeTextfield;

    public IMfdAJA GuitarNotation;
    public dTJHRNe PianoNotation;

    public void SetElementsColor(Color32 color)
    {
        // Either element may be left unassigned. Only the ones that are set get coloured.
        if (ModeIcon != null)
            ModeIcon.color = color;

        if (ModeTextfield != null)
            ModeTextfield.color = color;
    }
}
