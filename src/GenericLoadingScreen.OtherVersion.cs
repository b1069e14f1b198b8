/*
 * Singleton loading screen with a title, an uppercased heading, a step message and a description
 * with an optional logo. Show resets every text and opens the page. While it is open, SetStep and
 * SetDescription update it. The back button closes it only when the back button was shown, then
 * runs the cancel callback.
 */
using UnityEngine.UI;
using UnityEngine;
using System;

public class GenericLoadingScreen : AnimatedMenuPage<GenericLoadingScreen>
{
    public Text Heading;
    public Text Title;
    public Text Message;
    public Text Description;
    public Image SoundCloudImage;
    public GameObject BackButton;

    private bool cancelEnabled;
    private Action cancelCallback;

    public static void Show(string title, string heading = "", bool showBackButton = false, Action cancelCallback = null)
    {
        CreateInstance();
        Instance.ShowInstance(title, heading, showBackButton, cancelCallback);
    }

    private void ShowInstance(string title, string heading, bool showBackButton, Action cancelCallback)
    {
        // Stops coroutines left on this component from an earlier showing before the fields are
        // reset.
        StopAllCoroutines();

        // ToUpper needs a non-null heading, so callers must pass a string; the default is empty.
        Heading.text = heading.ToUpper();
        Title.text = title;
        Message.text = string.Empty;
        SoundCloudImage.gameObject.SetActive(false);
        Description.text = string.Empty;

        BackButton.SetActive(showBackButton);
        cancelEnabled = showBackButton;
        this.cancelCallback = cancelCallback;

        Open();
    }

    public void SetStep(string step)
    {
        Message.text = step;
    }

    public void SetDescription(string description, bool showSoundCloudLogo = false)
    {
        Description.text = description;
        SoundCloudImage.gameObject.SetActive(showSoundCloudLogo);
    }

    public static void Hide()
    {
        // Does nothing if the screen was never created.
        if (Instance == null)
            return;

        Instance.Close();
    }

    public override void OnBackPressed()
    {
        // Back presses are ignored unless this showing enabled the back button.
        if (!cancelEnabled)
            return;

        // The page is closed before the callback runs.
        Close();

        if (cancelCallback != null)
        {
            cancelCallback();
        }
    }
}
