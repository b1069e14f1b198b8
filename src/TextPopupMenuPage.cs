/*
 * Shows a popup with a title, a text field and an optional labelled switch, and hands the entered
 * text and the switch value to the caller's callback when Apply is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class TextPopupMenuPage : AnimatedMenuPage<TextPopupMenuPage>
{
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private InputField textInput;
    [SerializeField]
    private Text switchText;
    [SerializeField]
    private Switch switchComponent;

    private Action<string, bool> onActionCallback;

    ///////////////
    /// Functions 
    ///////////////

    public static void Show(string title, bool showSwitch, string switchMessage, Action<string, bool> callback)
    {
        TextPopupMenuPage e = CreateInstance();
        e.ShowInstance(title, showSwitch, switchMessage, callback);
    }

    void ShowInstance(string title, bool showSwitch, string switchMessage, Action<string, bool> callback)
    {
        titleText.text = title;
        // The label and the switch are shown or hidden together.
        this.switchText.gameObject.SetActive(showSwitch);
        this.switchComponent.gameObject.SetActive(showSwitch);
        if (showSwitch)
        {
            this.switchText.text = switchMessage;
        }
        this.onActionCallback = callback;

        Open();
    }

    public void OnApplyPressed()
    {
        if (onActionCallback != null)
        {
            // The switch value is passed even when the switch is hidden.
            onActionCallback(this.textInput.text, this.switchComponent.Value);
        }
        // The popup closes whether or not a callback was supplied.
        Close();
    }
}
