/*
 * Runs a rating prompt as faded views. The user picks a score and is sent to a store rating view
 * or to a feedback form. The feedback is posted to the server behind a sent view. ShowView
 * cross-fades from the current view and records it, and OnBackPressed and Close read that record.
 * Outcomes go to the RateGate singleton: completed when Done is pressed, or when a store link
 * opens from the rating button; aborted when the user closes early.
 */
using System;
using System.Linq;
using BestHTTP;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class RateGateMenu : SimpleMenuPage<RateGateMenu> {
    public CanvasGroup ratingSelectionView;
    public CanvasGroup giveRatingView;
    public CanvasGroup giveFeedbackView;
    public CanvasGroup feedbackSentView;

    public GameObject submitFeedbackButton;

    public InputField feedbackInput;

    public Text feedbackTitle;
    public Text feedbackText;

    public Text ratingTitle;
    public Text ratingText;

    /// <summary>
    /// Parsed from the clicked button's name; it stays 0 when the name has no digit, and it is sent
    /// with any feedback.
    /// </summary>
    private int currentRating;

    /// <summary>
    /// Null until Start shows the first view; Close checks it to decide whether to fade out first.
    /// </summary>
    private CanvasGroup currentView;

    /// <summary>
    /// Passed to every fade and swap so all transitions share one speed.
    /// </summary>
    public float transitionSpeed = 4;

    private void Start()
    {
        // The submit button follows the input text, so it is hidden while the field is empty.
        feedbackInput.onValueChanged.AddListener((str) => FeedbackInputChanged ());

        // Make sure we start from a clean state.
        ratingSelectionView.alpha = 0;
        giveRatingView.alpha = 0;
        giveFeedbackView.alpha = 0;
        feedbackSentView.alpha = 0;
        submitFeedbackButton.SetActive(false);
        // Every view starts transparent, so the selection view fades in from nothing.
        ShowView(ratingSelectionView);
    }

    protected override void Close()
    {
        if (currentView != null)
        {
            // base.Close runs as the fade's callback, so the page closes only after the current
            // view has faded.
            CanvasGroupAnimations.FadeOut(currentView, transitionSpeed, base.Close);
        }
        else
        {
            base.Close();
        }
    }

    public void OnSmileyClicked(GameObject button)
    {
        currentRating = 0;
        // Only the first digit in the name is read: a button named with "4" gives 4, and a name
        // containing "10" gives 1.
        var starIndex = button.name.IndexOfAny("0123456789".ToCharArray());
        if (starIndex != -1)
            int.TryParse(button.name.Substring(starIndex, 1), out currentRating);

        var starSettings = SingletonBehaviour<RateGate>.Instance.GetStarSettings(currentRating);

        if (starSettings == null)
        {
            // Without configured settings, scores below 4 go to feedback and 4 or above go to the
            // store view; e.g. 3 opens feedback, 5 opens rating.
            ShowView(currentRating < 4 ? giveFeedbackView : giveRatingView);
        }
        else if (starSettings.GoesToRating)
        {
            ratingTitle.text = starSettings.Title;
            ratingText.text = starSettings.Text;
            ShowView(giveRatingView);
        }
        else
        {
            feedbackTitle.text = starSettings.Title;
            feedbackText.text = starSettings.Text;
            ShowView(giveFeedbackView);
        }
    }

    public void OnRateTheAppClicked()
    {
        AnalyticsService.LogEvent ("Review App Pressed", null, false, true);
        AnalyticsService.LogEvent ("Review App", null, true, false);

        if (PlatformDefines.IOS)
        {
            // Each store helper opens the store and marks the gate completed before Close runs.
            OpenAppStoreProductLink(SingletonBehaviour<PrivarenInitializer>.Instance.AppleId);
        }
        else if (PlatformDefines.Android)
        {
            OpenGooglePlayStoreProductLink();
        } 
        else if(PlatformDefines.Editor)
        {
            throw new NotSupportedException();
        }

        Close();
    }

    public override void OnBackPressed()
    {
        // Back steps one view back: rating or feedback returns to score selection, the sent view
        // to the feedback form, and anything else closes as aborted.
        if (currentView == giveRatingView || currentView == giveFeedbackView)
        {
            ShowView(ratingSelectionView);
        }
        else if (currentView == feedbackSentView)
        {
            ShowView(giveFeedbackView);
        }
        else
        {
            OnClosePressed();
        }
    }

    public void OnClosePressed()
    {
        if (SingletonBehaviour<RateGate>.Instance != null)
        {
            SingletonBehaviour<RateGate>.Instance.MarkAsAborted();
        }

        Close();
    }

    public void OnSubmitFeedbackClicked()
    {
        if (feedbackInput.text.Length == 0)
        {
            // No feedback was added. Warn about it in a popup.
            GenericChoicePopup.Show(string.Empty, "Please give feedback.", new[] { "OK"});
            return;
        }

        // The sent view appears before the request finishes; the waiting screen stays until
        // OnFeedbackSendFinished, which ignores the response.
        ShowView(feedbackSentView);

        AnalyticsService.LogEvent("Feedback Sent", null, true, true);

        GenericWaitingScreen.StartWaiting(gameObject, "Sending feedback...");

        var request = new ApiRequest ("/rating/feedback", HTTPMethods.Post, null, true);
        request.AddParameter ("rating", currentRating);
        request.AddParameter ("feedback", feedbackInput.text);
        request.AddParameter ("instrument", ProfileManager.CurrentInstrument.DisplayString ());
        request.AddParameter ("platform", "Android");
        //Intentionally don't use build version here, so that build version matches with the version in Google Play.
        var version = AppVersionInfo.GetVersion();
        // Falls back to "N/A" when no version is available.
        request.AddParameter ("appVersion", version != null ? AppVersionInfo.GetVersion().ToString() : "N/A");
        request.AddParameter ("os", SystemInfo.operatingSystem);
        request.AddParameter ("model", SystemInfo.deviceModel);
        request.Execute(OnFeedbackSendFinished);

    }

    private void OnFeedbackSendFinished(ApiResponse response)
    {
        GenericWaitingScreen.StopWaiting(gameObject);
    }

    public void OnDoneClicked()
    {
        if (SingletonBehaviour<RateGate>.Instance != null)
        {
            SingletonBehaviour<RateGate>.Instance.MarkAsCompleted();
        }

        Close();
    }

    private void ShowView(CanvasGroup view)
    {
        // On the first call currentView is still null and is passed to Swap as such.
        CanvasGroupAnimations.Swap(currentView, view, transitionSpeed);
        currentView = view;
    }

    private void FeedbackInputChanged()
    {
        submitFeedbackButton.SetActive(feedbackInput.text.Length > 0);
    }

    private void OpenAppStoreProductLink(string appleAppId)
    {
        Application.OpenURL("itms-apps://itunes.apple.com/app/id" + appleAppId);
        SingletonBehaviour<RateGate>.Instance.MarkAsCompleted();
    }

    private void OpenGooglePlayStoreProductLink()
    {
        Application.OpenURL("market://details?id=com.privaren.privaren");
        SingletonBehaviour<RateGate>.Instance.MarkAsCompleted();
    }
}
