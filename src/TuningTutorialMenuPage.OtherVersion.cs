/*
 * Tutorial page that adds one message per string and checks off the previous message as each new
 * one arrives. At the end, the skip button and the instructions fade out, a final checkmark fades
 * in, and then a continue button fades in. Skip, back and continue all end in CloseTutorial. It
 * raises OnTuningTutorialClosed, closes this page and the tuner page, and navigates forward with
 * the result. Skipping first opens a confirmation tuner menu and closes only if that menu reports
 * Tuned or NoInstrument.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class TuningTutorialMenuPage : SimpleMenuPage<TuningTutorialMenuPage>
{
    public string VideoUrl { get; set; }
    public LayoutGroup messageGroup;
    public TuningTutorialMessage messagePrefab;
    public CanvasGroup instructions;
    public CanvasGroup finalCheckmark;
    public CanvasGroup continueButton;
    public CanvasGroup skipButton;

    public static event Action OnTuningTutorialSkipPressed;
    public static event Action OnTuningTutorialClosed;

    private List<TuningTutorialMessage> messages = new List<TuningTutorialMessage>();
    /// <summary>
    /// Speed passed to every fade helper on this page.
    /// </summary>
    private const float transitionSpeed = 4;

    private void Start()
    {
        // The final checkmark and the continue button start inactive and fully transparent until
        // ShowContinueButton reveals them.
        finalCheckmark.gameObject.SetActive(false);
        continueButton.gameObject.SetActive(false);
        finalCheckmark.alpha = 0;
        continueButton.alpha = 0;
    }

    public void AddMessage(string message)
    {
        // A new message means the previous string is done, so its checkmark turns on. The last
        // message is never checked; the final checkmark stands in for it.
        if (messages.Count > 0)
        {
            messages[messages.Count - 1].ShowCheckmark(true);
        }
        TuningTutorialMessage newMessage = messageGroup.transform.InstantiateAndPrepare<TuningTutorialMessage>(messagePrefab);
        messages.Add(newMessage);
        newMessage.text.text = message;
    }

    public void ShowContinueButton()
    {
        CanvasGroupUtils.FadeOut(skipButton, transitionSpeed);
        // The continue button fades in only from the completion callback of the instructions and
        // checkmark fade.
        CanvasGroupUtils.FadeValue(instructions, finalCheckmark, transitionSpeed, delegate
        {
            CanvasGroupUtils.FadeIn(continueButton, transitionSpeed);
        });
    }

    public void OnSkipPressed()
    {
        if (TuningTutorialMenuPage.OnTuningTutorialSkipPressed != null)
        {
            TuningTutorialMenuPage.OnTuningTutorialSkipPressed();
        }
        TunerIntroMenuBase<SkipTuningMenuPage>.Show(delegate(TunerMenuBase.CloseResult result)
        {
            if (result == TunerMenuBase.CloseResult.Tuned || result == TunerMenuBase.CloseResult.NoInstrument)
            {
                // The tutorial object may already be gone. In that case only the page closes.
                if (TuningTutorial.Instance != null)
                {
                    SingletonBehaviour<TuningTutorial>.Instance.FinishTutorial(didTune: false);
                }
                CloseTutorial(result);
            }
        });
    }

    public void OnContinuePressed()
    {
        // Listening stops before the page closes and navigation continues with the Tuned result.
        TunerAudio.StopListening(false, false);
        CloseTutorial(TunerMenuBase.CloseResult.Tuned);
    }

    public void OnReplayVideoPressed()
    {
        TuningTutorialAnalytics.ReplayVideoClicked();
        if (!string.IsNullOrEmpty(VideoUrl))
        {
            VideoPlayerPage.DownloadVideoThenPlay(VideoUrl, null);
        }
    }

    private void CloseTutorial(TunerMenuBase.CloseResult result)
    {
        if (TuningTutorialMenuPage.OnTuningTutorialClosed != null)
        {
            TuningTutorialMenuPage.OnTuningTutorialClosed();
        }
        Close();
        SimpleMenuPage<TunerMenuPage>.Hide();
        NavigationManager.NavigateForwards(result);
    }

    public override void OnBackPressed()
    {
        // Back acts like skip, including the confirmation menu.
        OnSkipPressed();
    }
}
