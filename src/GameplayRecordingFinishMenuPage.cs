/*
 * Drives the menu shown when a gameplay recording finishes, where the user can save the video to
 * the photo gallery, share it, or discard it. Zenject calls Initialize, which builds a controller
 * from the injected recorder and camera roll. Start uses that controller and the gallery
 * permissions, so injection must come first. Start subscribes to the controller's streams and the
 * recorder status, and turns them into a loading overlay, option visibility, notifications and
 * animated swaps between the default and discard panels. Each button handler reports an analytics
 * interaction and then calls the controller, and the recorder reaching Idle sends the page back.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

public class GameplayRecordingFinishMenuPage : SimpleMenuPage<GameplayRecordingFinishMenuPage>
{
    /// <summary>
    /// Fade time for swapping between the default and discard panels; the option swaps after a save
    /// use 0.75 s instead.
    /// </summary>
    private const float TransitionAnimationTime = 0.1f;
    
    [SerializeField]
    [Header("Menu components")]
    private GameplayRecordingFinishNotification notification;
    [SerializeField]
    private Text panelTitle;
    [SerializeField]
    private GameObject loadingPanel;
    
    [SerializeField]
    [Header("Menu panels")]
    private CanvasGroup defaultPanelCanvasGroup;
    [SerializeField]
    private CanvasGroup discardPanelCanvasGroup;
    
    [SerializeField]
    [Header("Single options")]
    private CanvasGroup shareOptionCanvasGroup;
    [SerializeField]
    private CanvasGroup downloadOptionCanvasGroup;
    [SerializeField]
    private CanvasGroup downloadedOptionCanvasGroup;
    [SerializeField]
    private CanvasGroup discardOptionCanvasGroup;
    [SerializeField]
    private CanvasGroup closeOptionCanvasGroup;

    /// <summary>
    /// Groups whose interactable flag SetupProcessingUI toggles while work is in progress; their
    /// active state is left alone.
    /// </summary>
    [SerializeField] 
    private CanvasGroup[] allOptions;
    
    private IRecordingService gameplayRecorder;
    private IPermissions permissions;
    private GameplayRecordingFinishMenuController controller;
    /// <summary>The source the page's button presses are reported under.</summary>
    protected string analyticsMenuSource = GameplayTrackingManager.SourceRecordingFinishedPopup;
    
    
    
    /// <summary>
    /// Runs on injection and creates the controller that Start subscribes to, so it has to run
    /// before Start.
    /// </summary>
    [Inject]
    public void Initialize(ICameraRoll gameplayRecordingFileHandler , IRecordingService gameplayRecorder, IPermissions permissions)
    {
        this.gameplayRecorder = gameplayRecorder;
        this.permissions = permissions;
        controller = new GameplayRecordingFinishMenuControllerImplementation(gameplayRecorder, gameplayRecordingFileHandler);
    }

    protected override void Close()
    {
        base.Close();
        
        // The session is finished only if the recorder is not already Idle.
        if (gameplayRecorder.Status.Value != GameplayRecorderStatus.Idle)
            gameplayRecorder.FinishSession();
    }

    protected virtual void Start()
    {
        notification.gameObject.SetActive(false);
        
        loadingPanel.SetActive(false);
        
        defaultPanelCanvasGroup.gameObject.SetActive(true);
        discardPanelCanvasGroup.gameObject.SetActive(false);

        // Options start in the unsaved state; download shows unless gallery permission is Denied
        // or Restricted, so NotDetermined still offers it.
        SetupVisibleOptions(false, permissions.ForSystemPhotoGallery);
        
        
        // ----------      Subscribing
        
        var isRecording = gameplayRecorder.Status.Select(status => status != GameplayRecorderStatus.Finished);

        // isRecording is true for every status except Finished, Idle included, so options stay
        // locked under the loading panel until the recorder finishes and the controller is not
        // processing.
        controller.Processing.CombineLatest(isRecording, (processing, recording) => processing || recording).Subscribe(SetupProcessingUI).AddTo(this);
        
        controller.VideoWasSaved.WhereTrue().Subscribe(HandleVideoWasSaved).AddTo(this);
        
        // A reported deletion leaves the page two seconds later.
        controller.VideoWasDeleted.WhereTrue().Delay(TimeSpan.FromSeconds(2)).Subscribe(_ => OnBackPressed()).AddTo(this);

        // A non-empty share result is recorded on the current session; with no session it is
        // ignored.
        controller.VideoWasShared.Where(_ => !String.IsNullOrEmpty(_)).Subscribe(_ =>
        {
            if(gameplayRecorder.Session == null)
                return;

            gameplayRecorder.Session.MarkAsSentToSocial(_);
        }).AddTo(this);       
        
        // Each new notification replaces any that is showing, because Show cancels the previous
        // animation and hide timer.
        controller.NotificationData.Subscribe(notification.Show).AddTo(this);
        
        controller.VisiblePanel.Subscribe(HandleVisiblePanel).AddTo(this);
        
        // The recorder reaching Idle at any time, including after Close finishes the session,
        // sends the page back.
        gameplayRecorder.Status.Where(_ => _ == GameplayRecorderStatus.Idle).Subscribe(_ => OnBackPressed()).AddTo(this);
    }

    /// <summary>
    /// Three cases by gallery permission: NotDetermined requests access, refreshes the options with
    /// the returned level and re-enters this method; Denied returns silently; every other status,
    /// Restricted included, logs the press and saves.
    /// </summary>
    public void OnSaveVideoPress()
    {
        // request permissions if not granted yet
        if (permissions.ForSystemPhotoGallery == PermissionStatus.NotDetermined)
        {
            permissions.RequestPermissionForSystemPhotoGallery()
                       .Subscribe(level =>
                        {
                            SetupVisibleOptions(false, level);
                            OnSaveVideoPress();
                        })
                       .AddTo(this);

            return;
        }
        
        // early return if access is denied
        if (permissions.ForSystemPhotoGallery == PermissionStatus.Denied)
        {
            return;
        }
        
        // usually just reaching this point
        GameplayTrackingManager.MissionGameplayScreenInteraction("Download", analyticsMenuSource, gameplayRecorder.Session);
        
        controller.SaveRecordedVideo();
    }
    
    public void OnShareVideoPress()
    {
        GameplayTrackingManager.MissionGameplayScreenInteraction("Share", analyticsMenuSource, gameplayRecorder.Session);
        
        controller.ShareRecordedVideo();
    }
    
    /// <summary>
    /// Discarding takes two steps: this starts it, OnKeepVideoPress cancels it and
    /// OnConfirmDiscardVideoPress discards the video.
    /// </summary>
    public void OnDiscardVideoPress()
    {
        GameplayTrackingManager.MissionGameplayScreenInteraction("Discard", analyticsMenuSource, gameplayRecorder.Session);
        
        controller.StartDiscardAttempt();
    }
    
    public void OnKeepVideoPress()
    {
        GameplayTrackingManager.MissionGameplayScreenInteraction("Discard No", analyticsMenuSource, gameplayRecorder.Session);
        
        controller.CancelDiscardAttempt();
    }
    
    public void OnConfirmDiscardVideoPress()
    {
        GameplayTrackingManager.MissionGameplayScreenInteraction("Discard Yes", analyticsMenuSource, gameplayRecorder.Session);
        
        controller.DiscardRecordedVideo();
    }

    
    // == Private Methods
    
    private void SetupVisibleOptions(bool isRecordingSaved, PermissionStatus galleryPermissions)
    {
        // Share always shows; once saved, downloaded replaces download and close replaces discard.
        var canAccessPhotoGallery = galleryPermissions != PermissionStatus.Denied && galleryPermissions != PermissionStatus.Restricted;
        
        SetCanvasGroupVisibility(shareOptionCanvasGroup, true);
        SetCanvasGroupVisibility(downloadOptionCanvasGroup, !isRecordingSaved && canAccessPhotoGallery);
        SetCanvasGroupVisibility(downloadedOptionCanvasGroup, isRecordingSaved);
        SetCanvasGroupVisibility(discardOptionCanvasGroup, !isRecordingSaved);
        SetCanvasGroupVisibility(closeOptionCanvasGroup, isRecordingSaved);
    }
    
    /// <summary>
    /// A hidden group is also made non-interactable, and a shown one interactable.
    /// </summary>
    private void SetCanvasGroupVisibility(CanvasGroup cg, bool isActive)
    {
        cg.interactable = isActive;
        cg.gameObject.SetActive(isActive);
    }

    /// <summary>
    /// Only interactable changes, so options hidden by SetupVisibleOptions stay hidden.
    /// </summary>
    private void SetupProcessingUI(bool isProcessing)
    {
        loadingPanel.SetActive(isProcessing);
        
        for (int i = 0; i < allOptions.Length; i++)
            allOptions[i].interactable = !isProcessing;
    }

    private void HandleVideoWasSaved(bool success)
    {
        if(!success)
            return;
        
        // Animated form of SetupVisibleOptions(true, ...): download fades to downloaded and
        // discard to close.
        CanvasGroupTransition(downloadOptionCanvasGroup, downloadedOptionCanvasGroup, 0.75f);
        CanvasGroupTransition(discardOptionCanvasGroup, closeOptionCanvasGroup, 0.75f);
    }
    
    private void HandleVisiblePanel(GameplayRecordingFinishMenuController.RecordingPanels visibleRecordingPanel)
    {
        CanvasGroup CGOut = null;
        CanvasGroup CGIn = null;
        string panelName = String.Empty;
        
        // Each panel fades out the other; the title changes at once, before the fade.
        switch (visibleRecordingPanel)
        {
            case GameplayRecordingFinishMenuController.RecordingPanels.DefaultPanel:
                panelName = "Recording complete";
                CGOut = discardPanelCanvasGroup;
                CGIn = defaultPanelCanvasGroup;
                break;
            case GameplayRecordingFinishMenuController.RecordingPanels.DiscardPanel:
                panelName = "Discard video?";
                CGOut = defaultPanelCanvasGroup;
                CGIn = discardPanelCanvasGroup;
                break;
        }

        panelTitle.text = panelName;
        CanvasGroupTransition(CGOut, CGIn, TransitionAnimationTime);
    }
    
    // == Static Methods
    
    private static void CanvasGroupTransition(CanvasGroup cgOut, CanvasGroup cgIn, float tweenTime = 0.75f)
    {
        // Skips when the outgoing group is already inactive or the incoming one is already active,
        // so repeated or initial emissions do nothing. Example: DefaultPanel at start has discard
        // (inactive) as cgOut and returns.
        if (!cgOut.gameObject.activeSelf || cgIn.gameObject.activeSelf)
            return;

        
        if (tweenTime > 0f)
        {
            // halfTheDuration is a third of tweenTime. With 0.75 s the objects swap at 0.25 s and
            // the fade-in runs from 0.5 to 1.25 s.
            float halfTheDuration = tweenTime / 3f;
            
            // Both groups stay non-interactable for the whole sequence, and OnComplete re-enables
            // them.
            cgOut.interactable = false;
            cgOut.alpha = 1;
            
            cgIn.interactable = false;
            cgIn.alpha = 0;

            Sequence switchSequence = DOTween.Sequence();
            switchSequence.Insert(0f, cgOut.DOFade(0f, tweenTime));
            switchSequence.InsertCallback(halfTheDuration,
                () =>
                {
                    // The outgoing object is deactivated partway through its fade, before that
                    // fade ends.
                    cgOut.gameObject.SetActive(false);
                    cgIn.gameObject.SetActive(true);
                });
            switchSequence.Insert(halfTheDuration * 2, cgIn.DOFade(1f, tweenTime));
            switchSequence.OnComplete(() =>
            {
                // cgOut is made interactable while inactive, so it is ready the next time it is
                // shown.
                cgOut.interactable = true;
                cgIn.interactable = true;
            });
            
            switchSequence.Play();
        }
        else
        {
            // A zero or negative time swaps instantly, with the same end state as the animated
            // path.
            cgOut.alpha = 0;
            cgOut.interactable = true;
            cgOut.gameObject.SetActive(false);
            
            cgIn.alpha = 1;
            cgIn.interactable = true;
            cgIn.gameObject.SetActive(true);
        }
    }
}
