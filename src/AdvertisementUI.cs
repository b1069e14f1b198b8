/*
 * Fills an ad panel from an AdContent and plays it. ShowAdContent stores the analytics indices and
 * first-ad flag, then sets the title, body, teacher button and premium button. It passes the
 * content to the base class's StartAdCoroutine, either at once when the assets are already
 * downloaded or once the icon download emits. ShowAdCoroutine logs the opening and marks the
 * profile. It shows the background and icon, waits for any ad audio, then shows a dismiss button.
 * The teacher button opens an enrollment form, and AddEmailMenuClosed sets the teacher claim once
 * an email exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class AdvertisementUI : AdvertisementBackground
{
    public const string AdSource = "Ad";

    public Text titleText;
    public Text bodyText;
    public Button goPremiumButton;
    public Button continuePlayingButton;
    public Button musicTeacherButton;
    public Text musicTeacherButtonText;
    public Text goPremiumButtonText;
    public RawImage downloadedIconTexture;

    //Analytics info
    private int lessonIndex;
    private int adIndex;

    /// <summary>
    /// Whether or not this is the first ad user encountered of this latest
    /// ad cycle. If true, will not display a premium button and user will
    /// have to go through at least 1 full ad to be able to dismiss it.
    /// </summary>
    private bool isFirstAd;

    private fWQaNPB shopManager;

    [Inject]
    public void Initialize(fWQaNPB shopManager_)
    {
        shopManager = shopManager_;
    }
    
    public void ShowAdContent(AdContent description, int lessonIndex_, int adIndex_, bool isFirstAd_ = false)
    {
        this.lessonIndex = lessonIndex_;
        this.adIndex = adIndex_;
        this.isFirstAd = isFirstAd_;

        // If an ad is already showing, the call stops here and the panel keeps its current
        // content, though the three fields above have already been overwritten.
        if (currentAdContent != null)
        {
            return;
        }

        titleText.text = description.TitleText;

        //Replace [ with <, ] with > to support bold tags
        string replacedBodyText = description.BodyText.Replace('[', '<').Replace(']', '>');
        bodyText.text = replacedBodyText;

        // The teacher button appears only when the ad asks for it and the current profile is not
        // already a teacher.
        bool showTeacherButton = description.TeacherButton && !ProfileManager.IsTeacher;
        musicTeacherButton.gameObject.SetActive(showTeacherButton);

        // The label is replaced only while a free trial is available; otherwise it keeps its
        // existing text.
        if (FreeTrial.FreeTrialIsAvailable())
        {
            goPremiumButtonText.text = "Try premium free for " + FreeTrial.FreeTrialLengthString();
        }

        goPremiumButton.gameObject.SetActive(!isFirstAd);
        // At this point, outside development mode both dismiss buttons are hidden until the
        // coroutine finishes.
        SetDismissButtonsActivity(PrivarenSettings.DevelopmentMode, isFirstAd);

        continueLessonInTimeLabel.gameObject.SetActive(false);

        if (description.HaveAllAssetsBeenDownloaded()) //Ad was pre-cached
        {
            StartAdCoroutine(description);
        }
        else //Not pre-cached, we'll have to download it
        {
            // Download failures pass through DoOnError before reaching the subscriber's error
            // handler. A Timeout error, raised after 15 seconds with no icon, reaches only the
            // subscriber's handler.
            this.adContentSubscription = description.OnIconTextureDownloaded()
                .DoOnError(OnDownloadError)
                .Timeout(TimeSpan.FromSeconds(15))
                .Subscribe(StartAdCoroutine, OnDownloadError);
        }
    }

    protected override IEnumerator ShowAdCoroutine()
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so
        // playback stops if the panel was destroyed before the coroutine ran.
        if (this == null)
            yield break;

        //User pressed ad button
        Analytics.SendLog("Ad Opened", null, false, true);
        Analytics.FlurrySendLog(AdSource, null);

        //Ad was shown to the user
        ProfileManager.Instance.Current.AdWasShown = true;

        SetBackgroundTexture();

		downloadedIconTexture.texture = currentAdContent.IconImageTexture;
        // The icon is sized at half its pixel dimensions, so a 256x128 texture gives a sizeDelta
        // of 128x64.
        if(currentAdContent.IconImageTexture != null)
		    downloadedIconTexture.rectTransform.sizeDelta = new Vector2(currentAdContent.IconImageTexture.width / 2f, currentAdContent.IconImageTexture.height / 2f);

        downloadedFader.Show();

        downloadedIconTexture.gameObject.SetActive(
            currentAdContent.IconImageTexture != null &&  !AdLessonController.Instance.NoFeedbackToUser );
		
        //If ad sound exists, play, otherwise just ignore
        NativeAudioClip adClip = currentAdContent.AdAudioClip;
        if (adClip != null)
        {
            adClip.Play(1f, false, false);
            // The coroutine suspends until the clip ends, so the dismiss buttons below appear only
            // after the audio.
            yield return WaitForClipToEnd(adClip);
        }

        // Passing true ignores development mode, so continuePlayingButton shows after a first ad
        // and dismissAdButton after any other.
        SetDismissButtonsActivity(true, isFirstAd);

        //Ad is complete!
        yield break;
    }

    private void SetDismissButtonsActivity(bool devMode, bool activeButton)
    {
        if (devMode)
        {
            continuePlayingButton.gameObject.SetActive(activeButton);
            dismissAdButton.gameObject.SetActive(!activeButton);
        }
        else
        {
            continuePlayingButton.gameObject.SetActive(false);
            dismissAdButton.gameObject.SetActive(false);
        }
    }

    public void UserPressedGoPremiumButton()
    {
        // Needs currentAdContent to be set for its AdId, along with the lesson and ad indices
        // stored by ShowAdContent.
        shopManager.HGMGQKB(
                false,
                null,
                AdSource,
                lessonIndex,
                adIndex,
                currentAdContent.AdId);
    }

    public void AddEmailMenuClosed(string menuName)
    {
        if (menuName == "AddTeacherEmailMenu")
        {
            // The handler detaches only when the teacher email menu closes, so other menus closing
            // leave it subscribed.
            PrivarenMenuManager.OnMenuClosed -= AddEmailMenuClosed;

            Profile profile = ProfileManager.Instance.Current;
            if (!string.IsNullOrEmpty(profile.Email))
            {
                SetIsTeacher();
            }
        }
    }

    public void UserPressedMusicTeacherButton()
    {
        musicTeacherButton.gameObject.SetActive(false);
        SimpleMenuPage<TeacherEnrollmentForm>.Show();
    }

    private void SetIsTeacher()
    {
        musicTeacherButtonText.text = "Thanks! You'll receive\nan email soon";
        ProfileManager.Instance.SetIsTeacher(Profile.ClaimsTeacherResult.Yes);
    }
}
