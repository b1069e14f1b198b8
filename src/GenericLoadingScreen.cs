using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a generic loading screen with optional progress information.
/// </summary>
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

    /// <summary>
    /// Shows the loading screen until the observable has terminated.
    /// </summary>
    public static void ShowFor<T>(
        UniRx.IObservable<T> observable,
        Action<T> onNext,
        Action<Exception> onError,
        string title,
        string heading = "",
        bool showBackButton = false)
    {
        // Publish lets the Hide-on-terminate subscription exist before the source starts producing
        // values.
        var publishedObservable = observable.Publish();
        var publishedDisposable = publishedObservable
            .DoOnTerminate(Hide)
            .Subscribe(onNext, onError);

        // Cancelling disposes the subscription, so onNext and onError are no longer called
        // afterwards.
        var cancelCallback = showBackButton ? (Action)publishedDisposable.Dispose : null;

        GenericLoadingScreen.Show(title, heading, showBackButton, cancelCallback);

        // Connecting last means that even a source that completes synchronously hides the screen
        // after Show has opened it.
        publishedObservable.Connect();
    }

    /// <summary>
    /// Show the generic loading screen with the specified properties.
    /// Concurrent loadings are not supported: there will be only 1 loading at any time.
    /// Upon further subsequent loadings, the title and description will be updated.
    /// By default only the Hide() method can close this loading screen.
    /// </summary>
    public static void Show(string title, string heading = "", bool showCancelButton = false, Action cancelCallback = null)
    {
        CreateInstance();
        Instance.ShowInstance(title, heading, showCancelButton, cancelCallback);
    }

    private void ShowInstance(string title, string heading, bool showCancelButton, Action cancelCallback)
    {
        // Stops coroutines left over from an earlier showing, because the single instance is
        // reused.
        this.StopAllCoroutines();

        // heading must not be null. It defaults to empty and is shown in upper case.
        this.Heading.text = heading.ToUpper();
        this.Title.text = title;
        this.Message.text = string.Empty;
        this.SoundCloudImage.gameObject.SetActive(false);
        this.Description.text = string.Empty;
        this.BackButton.SetActive(showCancelButton);

        this.cancelEnabled = showCancelButton;
        this.cancelCallback = cancelCallback;

        Open();
    }

    /// <summary>
    /// Shows the progress information.
    /// </summary>
    public void SetStep(string message)
    {
        this.Message.text = message;
    }

    public void SetDescription(string desc, bool soundcloud = false)
    {
        this.Description.text = desc;
        SoundCloudImage.gameObject.SetActive(soundcloud);
    }

    /// <summary>
    /// Hide a previously opened generic loading screen.
    /// </summary>
    public static void Hide()
    {
        // Without an instance there is nothing to close, and the call has no effect.
        if (GenericLoadingScreen.Instance == null)
        {
            return;
        }

        GenericLoadingScreen.Instance.Close();
    }

    public override void OnBackPressed()
    {
        // Without cancel enabled, back is ignored, so only Hide() can close the screen.
        if (!this.cancelEnabled)
            return;

        // The screen closes before cancelCallback runs. In ShowFor, that callback disposes the
        // subscription.
        this.Close();
        if (this.cancelCallback != null)
            this.cancelCallback();
    }
}
