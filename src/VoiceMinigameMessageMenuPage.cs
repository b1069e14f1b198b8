/*
 * Shows a popup in one of two modes. In message mode it shows a message and an OK button whose
 * press closes the page and runs a callback. In title mode it shows a title with no button and
 * closes itself after a timer. Each static entry creates the instance and calls the matching
 * ShowInstance overload, which switches the labels and button before calling Open.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VoiceMinigameMessageMenuPage : AnimatedMenuPage<VoiceMinigameMessageMenuPage> {
    public static void ShowMessage(string message, Action onMessageClosed) {
        var popUp = CreateInstance();
        popUp.ShowInstance(message, onMessageClosed);
    }

    public static void ShowTitle(string message, float timeSeconds = 0f) {
        var popUp = CreateInstance();
        popUp.ShowInstance(message, timeSeconds);
    }

    private void ShowInstance(string message, Action onMessageClosed) {
        this.onMessageClosed = onMessageClosed;
        titleLabel.gameObject.SetActive(false);
        okButton.gameObject.SetActive(true);
        messageLabel.text = message;
        messageLabel.gameObject.SetActive(true);
        Open();
    }

    private void ShowInstance(string title, float timeSeconds) {
        messageLabel.gameObject.SetActive(false);
        okButton.gameObject.SetActive(false);
        titleLabel.text = title;
        titleLabel.gameObject.SetActive(true);
        Open();
        // TimerExpired is scheduled by its method name, so renaming it would break this call; the
        // default of 0 seconds schedules the close with no delay.
        Invoke("TimerExpired", timeSeconds);
    }

    private void TimerExpired() {
        Close();
    }

    public void OnOkButtonPressed() {
        // Disabling the button stops a second press from closing again or running the callback
        // twice.
        okButton.interactable = false;
        Close();

        if (onMessageClosed != null) {
            onMessageClosed();
        }
    }

    [SerializeField]
    private Text messageLabel;

    [SerializeField]
    private Text titleLabel;

    [SerializeField]
    private Button okButton;

    private Action onMessageClosed;
}
