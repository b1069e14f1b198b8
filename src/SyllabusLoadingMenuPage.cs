/*
 * Shows a loading page until the syllabus has loaded, then shows the menu bar and closes the page
 * one second later. Loading can finish in the show coroutine, when the syllabus is already loaded,
 * or through the load-finished event, which the page listens to for its whole lifetime. Closing
 * prompts for push consent, runs the stored callback once the prompt reports, and raises
 * StartUpCompletedEvent.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

public class SyllabusLoadingMenuPage : AnimatedMenuPage<SyllabusLoadingMenuPage>
{
    private Action callback;
    private MenuManagerAnalytics menuManagerAnalytics;

    public static event Action StartUpCompletedEvent;

    public override float FadeInDuration
    {
        get { return 0f; }
    }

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

    private void SyllabusManager_OnSyllabusLoadFinished(bool success)
    {
        // Load results that arrive while the page is hidden are ignored.
        if (!Visible.Value)
        {
            return;
        }

        if (!success)
        {
            NoInternetPopup.Show();
            // After a failure AssertLoaded is called again, and the page stays open until a later
            // successful result arrives.
            SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();
            return;
        }

        NoInternetPopup.Hide();

        // A still-running show coroutine is stopped so that it cannot start a second close.
        StopAllCoroutines();
        PreloadAndClose();
    }

    [Inject]
    public void Initialize(MenuManagerAnalytics menuManagerAnalytics)
    {
        this.menuManagerAnalytics = menuManagerAnalytics;
    }

    public static void Show(Action callback = null)
    {
        // Only one page may be shown at a time, so a second call logs an error and is ignored,
        // dropping its callback.
        if (Visible.Value)
        {
            Debug.LogError("SyllabusLoadingMenuPage is already visible");
            return;
        }

        CreateInstance().ShowInstance(callback);
    }

    private void ShowInstance(Action callback)
    {
        StopAllCoroutines();

        this.callback = callback;
        Open();
    }

    protected override void Open()
    {
        base.Open();

        // On platforms other than iOS and macOS standalone, Voice skips loading and closes
        // straight into instrument onboarding.
        if (ProfileManager.CurrentInstrument == Instrument.Voice && !PlatformDefines.IOS && !PlatformDefines.StandaloneOSX)
        {
            Close();
            OnboardingInstrumentMenuPage.Show();
        }
        else
        {
            StartCoroutine(ShowCoroutine());
        }
    }

    private IEnumerator ShowCoroutine()
    {
        yield return new WaitForSeconds(FadeInDuration);

        SingletonBehaviour<SyllabusManager>.Instance.AssertLoaded();
        if (SingletonBehaviour<SyllabusManager>.Instance.Loaded)
        {
            PreloadAndClose();
        }
    }

    private void PreloadAndClose()
    {
        MenuBar.Show();

        this.DelayedCall(1f, Close);
    }

    protected override void Close()
    {
        base.Close();

        PushNotificationsManager.TryPromptPushNotifications(PushPermissionType.SecondLessonConsent, PushPermissionSource.SyllabusLoadingMenuPage).Subscribe(
            hasConsented =>
            {
                if (callback != null)
                {
                    callback();
                }
            });

        if (StartUpCompletedEvent != null)
        {
            StartUpCompletedEvent();
        }

        MenuManagerAnalytics.LogScreen(false);
    }
}
