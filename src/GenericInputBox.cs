/*
 * Shows a single text-input dialog. The static Show creates the shared instance and fills it
 * through the base page's UpdateContents, keeping the buttons in the given order. It then focuses
 * the input field, makes a background click behave like a back press, sets whether the close
 * button shows, and opens the page.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows a generic input box with an OK and Cancel button
/// </summary>
public class GenericInputBox : GenericInputMenuPage<GenericInputBox>
{
    public static void Show(
        string message,
        string inputFieldPlaceholder,
        string[] buttonLabels,
        Action<int?, string> callback = null,
        bool showCloseButton = true)
    {
        CreateInstance();
        Instance.ShowInstance(message, inputFieldPlaceholder, buttonLabels, callback, showCloseButton);
    }

    protected override void Update()
    {
        // Return counts as pressing Ok. OnButtonClicked ignores it while the page is hidden, so
        // Return does nothing when no box is open.
        if (Input.GetKeyDown(KeyCode.Return))
            this.OnButtonClicked((int)GenericChoiceButton.Choice.Ok);

        base.Update();
    }

    private void ShowInstance(
        string message,
        string inputFieldPlaceholder,
        string[] buttonLabels,
        Action<int?, string> callback = null,
        bool showCloseButton = true)
    {
        // Only one or two labels are accepted; zero or three or more throw before any text or
        // button is changed.
        if (buttonLabels.Length == 0 || buttonLabels.Length > 2)
            throw new ArgumentOutOfRangeException("buttonLabels");

        UpdateContents(message, inputFieldPlaceholder, buttonLabels, callback, false);
        this.inputField.ActivateInputField();
        this.CloseOnBackgroundClick();
        this.closeButton.gameObject.SetActive(showCloseButton);
        Open();
    }

    private void CloseOnBackgroundClick()
    {
        this.backgroundImage.gameObject.AddEventTrigger(UnityEngine.EventSystems.EventTriggerType.PointerClick, this.OnBackPressed);
    }
}
