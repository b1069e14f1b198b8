using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic input menu page.
/// </summary>
public class GenericInputMenuPage<T> : AnimatedMenuPage<T> where T : GenericInputMenuPage<T>
{
#pragma warning disable 649
    [SerializeField]
    protected Button closeButton = default(Button);
    [SerializeField]
    protected Text messageText = default(Text);
    [SerializeField]
    protected InputField inputField = default(InputField);
    [SerializeField]
    protected Image backgroundImage = default(Image);

    /// <summary>
    /// UpdateButtons reads index 1, so at least two buttons must be assigned.
    /// </summary>
    public GenericChoiceButton[] ChoiceButtons = default(GenericChoiceButton[]);
#pragma warning restore 649

    private Action<int?, string> callback;

    /// <summary>
    /// Raises the button clicked event.
    /// </summary>
    /// <param name="buttonIndex">Button index.</param>
    public void OnButtonClicked(int buttonIndex)
    {
        // Ignores clicks after closing, so the callback fires at most once per showing.
        if (!Visible.Value) {
            return;
        }

        // Closes first, then reports the input field text as it is at that moment.
        Close();

        if (callback != null) {
            callback(buttonIndex, inputField.text);
        }
    }

    /// <summary>
    /// Raises the back pressed event.
    /// </summary>
    public override void OnBackPressed()
    {
        base.OnBackPressed();

        if (callback != null) {
            // A null index tells the caller that the dialog was dismissed without a choice.
            callback(null, null);
        }
    }

    /// <summary>
    /// Updates the contents.
    /// </summary>
    /// <param name="message">Message.</param>
    /// <param name="defaultText">Default text.</param>
    /// <param name="buttonLabels">Button labels.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="swapsButtons">Swaps buttons.</param>
    protected void UpdateContents(string message, string defaultText, string[] buttonLabels, Action<int?, string> callback, bool swapsButtons)
    {
        // Throws before any field is changed, so a failed call leaves the dialog as it was.
        if (buttonLabels.Length > ChoiceButtons.Length) {
            throw new ArgumentOutOfRangeException(nameof(buttonLabels), "Too many buttonLabels for given ChoiceButtons");
        }

        messageText.text = message;
        inputField.text = defaultText;
        this.callback = callback;
        for (int i = 0; i < buttonLabels.Length; i++) {
            ChoiceButtons[i].Text.text = buttonLabels[i];
        }

        UpdateButtons(buttonLabels, swapsButtons);
    }

    /// <summary>
    /// Updates the buttons.
    /// </summary>
    /// <param name="buttonLabels">Button labels.</param>
    /// <param name="swapsButtons">Swaps buttons.</param>
    void UpdateButtons(string[] buttonLabels, bool swapsButtons)
    {
        // The second button is shown only when a second label exists.
        ChoiceButtons[1].gameObject.SetActive(buttonLabels.Length > 1);

        for (int i = 0; i < buttonLabels.Length; i++) {
            ChoiceButtons[i].Text.text = buttonLabels[i];
        }

        if (swapsButtons) {
            SwapButtons();
        }
    }

    /// <summary>
    /// Swaps the buttons.
    /// </summary>
    void SwapButtons()
    {
        if (ChoiceButtons.Length < 2) {
            return;
        }

        // Only the sibling order changes. Array indexes, and so the index sent to the callback,
        // stay the same.
        ChoiceButtons[ChoiceButtons.Length - 1].GetComponent<RectTransform>().SetSiblingIndex(0);
    }
}
