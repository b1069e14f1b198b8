/*
 * Shows a title and message in a singleton popup and hides it again after a fixed delay. SetText
 * shows each label only when its string is non-empty, and opens the popup only when a title is
 * given. Every call then starts a coroutine that clears both labels after three seconds and closes
 * the popup a quarter second later.
 */
using System.Collections;
using UnityEngine;

public class MiniGameNotification : SingletonBehaviour<MiniGameNotification> {
    public GameObject root;

    public UILabel notificationTitle;
    public UILabel notificationText;

    private Coroutine hideRoutine;

    void Awake() {
        RegisterSingleton();

        root.SetActive(false);
        // Hides both labels, and the timer started here keeps the root closed.
        SetText(string.Empty, string.Empty);
    }

    public void SetText(string title, string text) {
        if (!string.IsNullOrEmpty(title)) {
            notificationTitle.gameObject.SetActive(true);
            notificationTitle.text = title;
        } else {
            notificationTitle.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(text)) {
            notificationText.gameObject.SetActive(true);
            notificationText.text = text;
        } else {
            notificationText.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(title)) {
            root.SetActive(true);
        }

        // Each call restarts the timer, and any earlier timer is stopped.
        if (hideRoutine != null) {
            StopCoroutine(hideRoutine);
        }
        hideRoutine = StartCoroutine(HideAutomatically());
    }

    private IEnumerator HideAutomatically() {
        yield return new WaitForSeconds(3f);

        notificationTitle.text = string.Empty;
        notificationText.text = string.Empty;

        yield return new WaitForSeconds(0.25f);

        root.SetActive(false);
    }
}
