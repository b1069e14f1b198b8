/*
 * Base page for modal input dialogs. UpdateContents writes the message, the starting input text,
 * the callback and the button labels. A button click closes the page and passes the clicked choice
 * and the typed text to the callback. A back press passes null for both.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a generic input box with an OK and Cancel button
/// </summary>
public class GenericInputMenuPage<T> : AnimatedMenuPage<T> where T : GenericInputMenuPage<T>
{
    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Text messageText;
    [SerializeField]
    protected InputField inputField;
    [SerializeField]
    protected Image backgroundImage;
    public GenericChoiceButton[] ChoiceButtons;

    private Action<int?, string> callback;

    public void OnButtonClicked(int choice)
    {
        // Clicks that arrive while the page is not visible are dropped, so a closed page never
        // calls back.
        if (!MenuPage<T>.Visible.Value)
            return;

        // The page closes before the callback runs, so the callback sees it already closed.
        this.Close();
        if (this.callback != null)
            callback(choice, this.inputField.text);
    }

    public override void OnBackPressed()
    {
        base.OnBackPressed();

        // A null choice with null text tells a cancel apart from any button index, including 0.
        if (this.callback != null)
            this.callback(null, null);
    }

    protected void UpdateContents(
        string message,
        string inputFieldPlaceholder,
        string[] buttonLabels,
        Action<int?, string> callback,
        bool reverseOrder)
    {
        // More labels than buttons throws before the message, input or callback is changed.
        if (buttonLabels.Length > this.ChoiceButtons.Length)
            throw new ArgumentOutOfRangeException("buttonLabels", "Too many buttonLabels for given ChoiceButtons");

        this.messageText.text = message;
        this.inputField.text = inputFieldPlaceholder;
        this.callback = callback;

        for (int i = 0; i < buttonLabels.Length; i++)
        {
            this.ChoiceButtons[i].Text.text = buttonLabels[i];
        }

        this.UpdateButtons(buttonLabels, reverseOrder);
    }

    private void UpdateButtons(string[] buttonLabels, bool reverseOrder)
    {
        // The second button shows only when there are at least two labels, so this needs at least
        // two ChoiceButtons.
        ChoiceButtons[1].gameObject.SetActive(buttonLabels.Length > 1);
        for (int i = 0; i < buttonLabels.Length; i++)
        {
            this.ChoiceButtons[i].Text.text = buttonLabels[i];
        }

        if (reverseOrder)
        {
            this.SwapButtons();
        }
    }

    private void SwapButtons()
    {
        if (this.ChoiceButtons.Length < 2)
            return;

        // The last button moves to the first sibling slot, so with two buttons [A, B] the layout
        // becomes B then A.
        this.ChoiceButtons[ChoiceButtons.Length - 1].GetComponent<RectTransform>().SetSiblingIndex(0);
    }
}
