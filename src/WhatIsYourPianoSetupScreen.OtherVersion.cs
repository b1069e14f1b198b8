/*
 * An onboarding question about the user's piano setup, with a question view and a result view that
 * cross-fade through CanvasGroupUtils. Each answer button goes to HandleAnswer, which logs
 * analytics and then either shows a result message or closes the screen. Back from the result view
 * returns to the question, and Close fades out the current view before the base close. The static
 * methods chain video events: after FirstPianoSyllabusMissionClicked, the screen is shown once the
 * first syllabus video has been opened and closed.
 */
using Phantom;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WhatIsYourPianoSetupScreen : SimpleMenuPage<WhatIsYourPianoSetupScreen>
{
    const float screenFadeSpeed = 5.0f;

    enum ePianoType { Acoustic, Electric, Midi, NoPiano }

    public CanvasGroup questionView;
    public CanvasGroup resultView;

    public Text resultText;

    /// <summary>
    /// Null until Start, so the first CrossFade has no view to fade from.
    /// </summary>
    CanvasGroup currentView;

    public float transitionSpeed = 4.0f;

    void Start()
    {
        // Both views start invisible so the first cross-fade brings the question view up from
        // zero.
        questionView.alpha = 0.0f;
        resultView.alpha = 0.0f;
        ShowView(questionView);
    }

    void ShowView(CanvasGroup view)
    {
        CanvasGroupUtils.CrossFade(currentView, view, transitionSpeed);
        currentView = view;
    }

    public override void OnBackPressed()
    {
        // Back on the result view returns to the question instead of leaving the page.
        if (currentView == resultView)
        {
            ShowView(questionView);
        }
        else
        {
            base.OnBackPressed();
        }
    }

    protected override void Close()
    {
        if (currentView != null)
        {
            // The base close is deferred until the fade-out completes.
            CanvasGroupUtils.FadeOut(currentView, transitionSpeed, () => { base.Close(); });
        }
        else
        {
            base.Close();
        }
    }

    public static void FirstPianoSyllabusMissionClicked()
    {
        // Each call adds the handler, which removes itself once the matching video opens.
        VideoTaskUI.OnVideoOpened += HandleOnVideoOpened;
    }

    static void HandleOnVideoOpened(VideoMissionTaskData videoMissionTaskData)
    {
        // Other videos are ignored and the handler stays subscribed until the first syllabus video
        // opens.
        if (videoMissionTaskData == FirstTaskUtils.FirstPianoSyllabusVideoTask())
        {
            VideoTaskUI.OnVideoOpened -= HandleOnVideoOpened;
            VideoTaskUI.OnVideoClosed += HandleOnVideoClosed;
        }
    }

    static void HandleOnVideoClosed(VideoMissionTaskData videoMissionTaskData)
    {
        // Unsubscribes before Show so that later video closes do not reopen the screen.
        VideoTaskUI.OnVideoClosed -= HandleOnVideoClosed;
        Show();
    }

    void ShowResultScreen(string resultString)
    {
        resultText.text = resultString;
        ShowView(resultView);
    }

    void HandleAnswer(ePianoType pianoEnum)
    {
        var eventData = new Dictionary<string, string>();
        // For example, Midi gives hasPiano "True" and pianoType "Midi", while NoPiano gives
        // "False" and "NoPiano".
        eventData["hasPiano"] = pianoEnum == ePianoType.NoPiano ? "False" : "True";
        eventData["pianoType"] = pianoEnum.ToString();
        PrivarenAnalytics.LogWithDeviceInfo("User Setup Answered", "Feedback", string.Empty, eventData, true, true);

        if (pianoEnum == ePianoType.NoPiano)
        {
            ShowResultScreen("Unfortunately, we require a real instrument to use Privaren");
        }
        else if (pianoEnum == ePianoType.Midi && IsRunningAndroidDevice())
        {
            ShowResultScreen("Can your keyboard make sound?\n\nPrivaren on Android doesn’t have direct\nMIDI support yet, but as long as your keyboard\nmakes sound you’re good to go.");
        }
        else
        {
            // Any other answer closes the screen straight away.
            Close();
        }
    }

    static bool IsRunningAndroidDevice()
    {
        return true;
    }

    void RedirectToFirstPianoSongTask()
    {
        var task = FirstTaskUtils.FirstAcousticPianoSongTask();
        if (task == null)
            return;

        var songOverviewsList = new List<SongOverview>(FindObjectsOfType(typeof(SongOverview)) as SongOverview[]);
        var pianoSongCollectionOverview = songOverviewsList.Find(s => s.SongData.SongId == task.SongId);
        if (pianoSongCollectionOverview != null)
            pianoSongCollectionOverview.OnPlayClicked();
    }

    public void UserPressedAcousticPiano()
    {
        HandleAnswer(ePianoType.Acoustic);
    }

    public void UserPressedElectricPiano()
    {
        HandleAnswer(ePianoType.Electric);
    }

    public void UserPressedMidi()
    {
        HandleAnswer(ePianoType.Midi);
    }

    public void UserPressedNoPiano()
    {
        HandleAnswer(ePianoType.NoPiano);
    }

    public void UserPressedContinue()
    {
        // Reached from the result view; Close fades that view out first.
        Close();
    }
}
