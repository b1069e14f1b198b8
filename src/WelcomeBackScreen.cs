/*
 * Shows a welcome-back page that waits for syllabus data, then shows the menu bar and closes
 * itself one second later. Closing runs a push-notification prompt whose result triggers the
 * caller's callback, and it also raises StartUpCompletedEvent. Syllabus readiness is detected two
 * ways: ShowCoroutine checks Loaded right after AssertLoaded, and the load-finished handler,
 * subscribed in Awake and removed in OnDestroy, reacts to a later result. For Drums on platforms
 * other than iOS and standalone macOS, the page closes at once and opens instrument selection
 * instead.
 */
using MusicRepresentations;
using System.Collections;
using UniRx;
using UnityEngine;

public class WelcomeBackScreen : AnimatedMenuPage<WelcomeBackScreen>
{
    /// <summary>
    /// Raised at the end of every Close.
    /// </summary>
    public static event System.Action StartUpCompletedEvent;

    /// <summary>
    /// Stored by ShowInstance and invoked from the push-prompt subscription in Close.
    /// </summary>
    private System.Action callback;

    /// <summary>
    /// A value of zero makes the wait in ShowCoroutine zero seconds.
    /// </summary>
    public override float FadeInDuration { get { return 0.0f; } }

    protected override void Awake()
    {
        base.Awake();
        SyllabusManager.OnSyllabusLoadFinished += SyllabusManager_OnSyllabusLoadFinished;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SyllabusManager.OnSyllabusLoadFinished -= SyllabusManager_OnSyllabusLoadFinished;
    }

    /// <summary>
    /// A failure shows the no-internet popup and calls AssertLoaded again; a success hides the
    /// popup and proceeds.
    /// </summary>
    private void SyllabusManager_OnSyllabusLoadFinished(bool success)
    {
        // If we are not on this screen, do nothing
        if (!MenuPage<WelcomeBackScreen>.Visible.Value)
            return;

        // If the syllabus download failed, show the "no internet" screen
        if (!success)
        {
            NoInternetPopup.Show();
            SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();
        }
        else
        {
            // Else continue with things going well
            NoInternetPopup.Hide();
            // Stopping ShowCoroutine here keeps it from calling PreloadAndClose a second time.
            StopAllCoroutines();
            PreloadAndClose();
        }
    }

    public static void Show(System.Action callback = null)
    {
        // A second Show while the page is visible only logs an error.
        if (MenuPage<WelcomeBackScreen>.Visible.Value)
        {
            Debug.LogError("WelcomeBackScreen is already visible");
            return;
        }

        CreateInstance();
        MenuPage<WelcomeBackScreen>.Instance.ShowInstance(callback);
    }

    private void ShowInstance(System.Action callback)
    {
        // Stop potential earlier ShowCoroutine
        StopAllCoroutines();

        // Store callback
        this.callback = callback;

        // Show the menu
        Open();
    }

    protected override void Open()
    {
        base.Open();

        // This is true only when the current instrument is Drums and the platform is neither iOS
        // nor standalone macOS.
        bool showOnboardingInstrumentSelection =
                ProfileManager.CurrentInstrument == Instrument.Drums &&
                !PlatformDefines.IOS  && !PlatformDefines.StandaloneOSX;

        // Special handling for percussion menu as we need to show the instrument
        // selection menu first before proceeding
        if (showOnboardingInstrumentSelection)
        {
            Close();
            SimpleMenuPage<OnboardingInstrumentMenuPage>.Show();
        }
        else
        {
            StartCoroutine(ShowCoroutine());
        }
    }

    private IEnumerator ShowCoroutine()
    {
        yield return new WaitForSeconds(FadeInDuration);

        // After building, we will know if syllabus data is ready
        SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();
        if (SingletonBehaviour<SyllabusManager>.Instance.Loaded)
        {
            PreloadAndClose();
        }
    }

    private void PreloadAndClose()
    {
        MenuBar.Show();
        // The page closes one second after the menu bar appears.
        this.DelayedCall(1.0f, Close);
    }

    protected override void Close()
    {
        base.Close();

        // The callback runs whatever value the prompt reports.
        PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.SecondLessonConsent, PushPermissionSource.WelcomeBackScreen, false).Subscribe((bool value) =>
        {
            if (callback != null)
            {
                callback();
            }
        });
		if (StartUpCompletedEvent != null){
			StartUpCompletedEvent ();
		}
        MenuManagerAnalytics.LogScreen(false);
    }
}
