/*
 * Shows a text-input popup with one or two buttons. Show creates an instance, fills message,
 * default text, labels and callback through the base page, focuses the input field, makes a
 * background click act as back, sets the close button's visibility, and opens.
 */
using System;
using UnityEngine;

/// <summary>
/// Generic input box popup.
/// </summary>
public class GenericInputBox : GenericInputMenuPage<GenericInputBox>
{
    /// <summary>
    /// Show the specified popup.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="defaultText">Default text.</param>
    /// <param name="buttonLabels">Button labels.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="showsCloseButton">If set to <c>true</c> shows close button.</param>
    public static void Show(string message, string defaultText, string[] buttonLabels, Action<int?, string> callback = null, bool showsCloseButton = true)
    {
        CreateInstance().ShowInstance(message, defaultText, buttonLabels, callback, showsCloseButton);
    }

    protected override void Update()
    {
        // Return counts as a click on button 0; OnButtonClicked ignores it while the page is
        // hidden and passes index 0 and the field's text to the callback.
        if (Input.GetKeyDown(KeyCode.Return)) {
            OnButtonClicked(0);
        }

        base.Update();
    }

    void ShowInstance(string message, string defaultText, string[] buttonLabels, Action<int?, string> callback = null, bool showsCloseButton = true)
    {
        // Only one or two labels are accepted; the second button is hidden when there is one.
        if (buttonLabels.Length == 0 || buttonLabels.Length > 2) {
            throw new ArgumentOutOfRangeException(nameof(buttonLabels));
        }

        UpdateContents(message, defaultText, buttonLabels, callback, false);

        inputField.ActivateInputField();
        CloseOnBackgroundClick();
        closeButton.gameObject.SetActive(showsCloseButton);
        Open();
    }

    void CloseOnBackgroundClick()
    {
        // A background click runs OnBackPressed, which hands a null index and null text to the
        // callback.
        EventTriggerUtil.RegisterEventTrigger(backgroundImage.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerClick, OnBackPressed);
    }
}
