/*
 * Runs save, share and discard on the recorder's current video through the camera-roll handler and
 * republishes each outcome as observables for the page. Each action sets the shared processing
 * flag, subscribes to the handler's result, and in the callback sets the matching flag or subject
 * and pushes a notification. The constructor wraps the private ReactiveProperties as read-only
 * views, so only this class can write them. Nothing here requires StartDiscardAttempt before
 * DiscardRecordedVideo; that order comes from the caller.
 */
using System;
using UniRx;

/// <summary>
/// Turns file-handler results into state the page observes; each action does nothing when the
/// recorder has no video URL.
/// </summary>
public class GameplayRecordingFinishMenuControllerImplementation : GameplayRecordingFinishMenuController
{
    // dependencies
    private readonly ICameraRoll gameplayRecordingFileHandler;
    /// <summary>
    /// VideoURL is read on each call rather than stored, so an action uses whatever URL the
    /// recorder holds when it is called.
    /// </summary>
    private readonly IRecordingService gameplayRecorder;
    
    // state
    private readonly ReactiveProperty<bool> processing = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Only ever moves from false to true. ReactiveProperty skips equal values, so a second
    /// successful save emits nothing new.
    /// </summary>
    private readonly ReactiveProperty<bool> videoWasSaved = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Set once, on a successful delete. The page closes itself after seeing true.
    /// </summary>
    private readonly ReactiveProperty<bool> videoWasDeleted = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Subjects do not replay, so share results and notifications sent before the page subscribes
    /// are lost.
    /// </summary>
    private readonly Subject<string> videoWasShared = new Subject<string>();
    /// <summary>
    /// Starts on DefaultPanel; as a ReactiveProperty it replays this to new subscribers, so the
    /// page sets its title on subscribe.
    /// </summary>
    private readonly ReactiveProperty<GameplayRecordingFinishMenuController.RecordingPanels> visibleRecordingPanel = new ReactiveProperty<GameplayRecordingFinishMenuController.RecordingPanels>(GameplayRecordingFinishMenuController.RecordingPanels.DefaultPanel);
    /// <summary>
    /// A failure whose error string is empty pushes nothing here, so the player gets no message in
    /// that case.
    /// </summary>
    private readonly Subject<GameplayRecordingFinishNotification.NotificationData> notificationData = new Subject<GameplayRecordingFinishNotification.NotificationData>();

    public GameplayRecordingFinishMenuControllerImplementation(IRecordingService gameplayRecorder, ICameraRoll gameplayRecordingFileHandler)
    {
        this.gameplayRecorder = gameplayRecorder;
        this.gameplayRecordingFileHandler = gameplayRecordingFileHandler;
        
        // The read-only wrappers hide the setters but still replay the current value, so a new
        // subscriber immediately gets false or DefaultPanel.
        Processing = new ReadOnlyReactiveProperty<bool>(processing);
        VideoWasSaved = new ReadOnlyReactiveProperty<bool>(videoWasSaved);
        VideoWasDeleted = new ReadOnlyReactiveProperty<bool>(videoWasDeleted);
        VideoWasShared = videoWasShared;
        VisiblePanel = new ReadOnlyReactiveProperty<GameplayRecordingFinishMenuController.RecordingPanels>(visibleRecordingPanel);
        NotificationData = notificationData;
    }
    

    public IObservable<bool> Processing { get; private set; }
    public IObservable<bool> VideoWasSaved { get; private set; }
    public IObservable<bool> VideoWasDeleted { get; private set; }
    public IObservable<string> VideoWasShared { get; private set; }
    public IObservable<GameplayRecordingFinishMenuController.RecordingPanels> VisiblePanel { get; private set; }
    public IObservable<GameplayRecordingFinishNotification.NotificationData> NotificationData { get; private set; }
    
    
    // public methods

    public void SaveRecordedVideo()
    {
        if(string.IsNullOrEmpty(gameplayRecorder.VideoURL))
            return;
            
        // Set before the handler call so the page locks its buttons while the save runs.
        processing.Value = true;

        // Result cases: success with no error, failure with a message, or failure with an empty
        // message. The last one only clears processing and leaves every other state unchanged.
        gameplayRecordingFileHandler.SaveFileToPhotoGallery(gameplayRecorder.VideoURL).Subscribe(vo =>
                                    {
                                        // Cleared before the result is checked, so a failure also
                                        // unlocks the buttons.
                                        processing.Value = false;
                                        
                                        if (vo.success)
                                        {
                                            videoWasSaved.Value = true;
                                            
                                            // Icon is left unset, so it takes the first enum
                                            // member, Success.
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Green,
                                                Text = "Video saved to gallery"
                                            });
                                        }
                                        else if(!String.IsNullOrEmpty(vo.error))
                                        {
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Red,
                                                Text = "Video could not be saved",
                                                Icon = GameplayRecordingFinishNotification.NotificationData.Icons.Error
                                            });
                                        }
                                    });
    }
    
    public void ShareRecordedVideo()
    {
        // Same guard as the save. A null or empty URL returns before processing is set, so the
        // page never locks.
        if(string.IsNullOrEmpty(gameplayRecorder.VideoURL))
            return;
            
        processing.Value = true;

        gameplayRecordingFileHandler.LaunchShareModalForFile(gameplayRecorder.VideoURL).Subscribe(vo =>
                                    {
                                        processing.Value = false;
                                        
                                        // Unlike save, success leaves no lasting flag, so the
                                        // video can be shared again and each success emits again.
                                        if (vo.success)
                                        {
                                            // The activity string is passed on so the page can
                                            // mark the session as sent to social.
                                            videoWasShared.OnNext(vo.activity);
                                            
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Green,
                                                Text = "Video shared"
                                            });
                                        }
                                        else if(!String.IsNullOrEmpty(vo.error))
                                        {
                                            // No flag is set on failure. The page only learns of
                                            // it through the toast and the unlocked buttons.
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Red,
                                                Text = "Video wasn't shared",
                                                Icon = GameplayRecordingFinishNotification.NotificationData.Icons.Error
                                            });
                                        }
                                    });
    }
    
    public void DiscardRecordedVideo()
    {
        // With a null or empty URL the confirm press does nothing and the discard panel stays
        // visible.
        if(string.IsNullOrEmpty(gameplayRecorder.VideoURL))
            return;
            
        processing.Value = true;

        // Processing is not cleared on success, so the buttons stay locked until the page closes
        // after the delete.
        gameplayRecordingFileHandler.DiscardFile(gameplayRecorder.VideoURL).Subscribe(vo =>
                                    {
                                        if (vo.success)
                                        {
                                            // The page waits two seconds after this value turns
                                            // true before it closes.
                                            videoWasDeleted.Value = true;
                                            
                                            // A successful delete is shown with the red colour and
                                            // the Error icon, the same styling as the failure
                                            // message below.
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Red,
                                                Text = "Video deleted",
                                                Icon = GameplayRecordingFinishNotification.NotificationData.Icons.Error
                                            });
                                        }
                                        else if(!String.IsNullOrEmpty(vo.error))
                                        {
                                            // Only a reported error unlocks the buttons; a failure
                                            // with an empty error leaves processing set.
                                            processing.Value = false;
                                            
                                            notificationData.OnNext(new GameplayRecordingFinishNotification.NotificationData()
                                            {
                                                Color = Theme.Red,
                                                Text = "Video could not be deleted",
                                                Icon = GameplayRecordingFinishNotification.NotificationData.Icons.Error
                                            });
                                        }
                                    });
    }
    
    public void StartDiscardAttempt()
    {
        // Setting the panel that is already showing emits nothing, because the ReactiveProperty
        // ignores equal values.
        visibleRecordingPanel.Value = GameplayRecordingFinishMenuController.RecordingPanels.DiscardPanel;
    }
    
    public void CancelDiscardAttempt()
    {
        // This returns the page to the default panel. The video and every flag are left untouched.
        visibleRecordingPanel.Value = GameplayRecordingFinishMenuController.RecordingPanels.DefaultPanel;
    }
    
}
