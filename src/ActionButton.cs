using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of a song-editor popup that stands for one editor action: the popup turns it on or off
/// as the action becomes possible (IsActionEnabled) and may relabel it.
/// </summary>
public class ActionButton : MonoBehaviour
{
    [Tooltip("The button; the one on this object when not set")]
    public Button Button;
    [Tooltip("The label; the first Text below this object when not set")]
    public Text Label;

    private Button ButtonComponent
    {
        get
        {
            if (Button == null) { Button = GetComponent<Button>(); }
            return Button;
        }
    }

    /// <summary>Whether the action can be chosen now; a disabled button takes no clicks.</summary>
    public bool IsActionEnabled
    {
        get { return ButtonComponent.interactable; }
        set { ButtonComponent.interactable = value; }
    }

    public void SetText(string text)
    {
        if (Label == null) { Label = GetComponentInChildren<Text>(); }
        Label.text = text;
    }
}
