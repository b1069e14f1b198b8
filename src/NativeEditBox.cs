using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Text entry that sits on a uGUI InputField of the same object; on a phone the platform's own
/// edit box is laid over it. Off a phone the InputField itself takes the text, focus and visibility.
/// </summary>
[RequireComponent(typeof(InputField))]
public class NativeEditBox : MonoBehaviour
{
    private InputField inputField;
    private bool visible = true;

    /// <summary>The InputField this box edits.</summary>
    public InputField InputField
    {
        get
        {
            if (inputField == null) { inputField = GetComponent<InputField>(); }
            return inputField;
        }
    }

    /// <summary>The text entered.</summary>
    public string text
    {
        get { return InputField.text; }
        set { InputField.text = value; }
    }

    /// <summary>Whether the edit box is currently shown.</summary>
    public bool Visible { get { return visible; } }

    /// <summary>Gives the box the keyboard focus, or takes it away.</summary>
    public void SetFocus(bool focused)
    {
        if (focused) { InputField.ActivateInputField(); }
        else { InputField.DeactivateInputField(); }
    }

    /// <summary>Shows or hides the edit box; a hidden box loses its focus.</summary>
    public void SetVisible(bool visible)
    {
        this.visible = visible;
        if (!visible) { SetFocus(false); }
    }
}
