/*
 * A transition screen shown while the syllabus loads for a returning user. Show creates the
 * instance; while the screen is already visible, a further Show only runs its callback. Open
 * starts ShowCoroutine, which puts a waiting screen above this canvas and asks SyllabusManager to
 * load. It finishes either at once, when the syllabus is already loaded, or through the
 * OnSyllabusLoadFinished event. PreloadAndClose shows the menu bar and closes after one second,
 * and Close hands the callback to the reminder observable.
 */
using Phantom;
using System;
using System.Collections;
using UniRx;
using UnityEngine;

public class WelcomeBackScreen : AnimatedMenuPage<WelcomeBackScreen>
{
    /// <summary>
    /// Zero fade; the same value is the delay at the start of ShowCoroutine.
    /// </summary>
    public override float FadeInDuration { get { return 0f; } }

    Action callback;

    MenuManager.eMenuPageToStartAccess startAccess;

    protected override void Awake()
    {
        base.Awake();
        // The static event stays subscribed for the object's whole lifetime, which is why
        // OnDestroy removes the handler.
        SyllabusManager.OnSyllabusLoadFinished += SillabusManager_OnSillabusLoadFinished;
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        SyllabusManager.OnSyllabusLoadFinished -= SillabusManager_OnSillabusLoadFinished;
    }

    void SillabusManager_OnSillabusLoadFinished(bool HasInternet)
    {
        // Because the subscription lasts the whole lifetime, load events that arrive while the
        // screen is hidden are ignored.
        if (!Visible)
            return;

        if (!HasInternet)
        {
            // With no internet the screen stays up behind the popup; AssertLoaded is called again,
            // and this handler runs on the next finish event.
            SimpleMenuPage<NoInternetPopup>.Show();
            SyllabusManager.Instance.AssertLoaded();
            return;
        }

        SimpleMenuPage<NoInternetPopup>.Hide();
        // Stops ShowCoroutine so that it cannot call PreloadAndClose a second time.
        StopAllCoroutines();
        PreloadAndClose();
    }

    public static void Show(MenuManager.eMenuPageToStartAccess startAccess, Action callback = null)
    {
        CreateInstance();
        Instance.ShowInstance(startAccess, callback);
    }

    void ShowInstance(MenuManager.eMenuPageToStartAccess startAccess, Action callback)
    {
        if (Visible)
        {
            // When already visible, the new callback runs at once and the stored one and
            // startAccess stay unchanged.
            if (callback != null)
                callback();
            return;
        }

        StopAllCoroutines();
        this.callback = callback;
        this.startAccess = startAccess;
        Open();
    }

    protected override void Open()
    {
        base.Open();
        MenuManager.Instance.PopFromStack(this);
        PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
        StartCoroutine(ShowCoroutine());
    }

    IEnumerator ShowCoroutine()
    {
        yield return new WaitForSeconds(FadeInDuration);
        GenericWaitingScreen.StartWaiting(gameObject, "Loading syllabus...");
        SyllabusManager.Instance.AssertLoaded();
        var canvas = GetComponent<Canvas>();
        var waitingScreenCanvas = MenuPage<GenericWaitingScreen>.Instance.GetComponent<Canvas>();
        // Puts the waiting screen one sorting layer above this canvas, for example 10 becomes 11,
        // so it draws on top.
        waitingScreenCanvas.sortingOrder = canvas.sortingOrder + 1;
        if (SyllabusManager.Instance.Loaded)
            PreloadAndClose();
    }

    void PreloadAndClose()
    {
        MenuBar.Show(startAccess);

        // Closes after a one-second delay, once the menu bar has been shown.
        TaskManager.WaitFor(this, 1f, Close);
    }

    protected override void Close()
    {
        base.Close();
        GenericWaitingScreen.StopWaiting(gameObject);

        // The callback runs inside Subscribe, so it fires only when, and as often as, the reminder
        // observable emits.
        Reminders.FreeLessonReminder.CreateReminderIfEligible(ReminderType.WelcomeBackScreen)
            .Subscribe(_ =>
            {
                if (callback != null)
                    callback();
            });

        MenuManagerAnalytics.LogScreen(false);
    }

}
