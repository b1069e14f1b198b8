using UniRx;

/// <summary>
/// What the page shown after a recording ends observes and asks for: whether the video is being
/// worked on, was saved, deleted or shared (with the share activity), the notices to show, which
/// panel is visible, and the actions on the recorded video.
/// </summary>
public interface GameplayRecordingFinishMenuController
{
    IObservable<bool> Processing { get; }
    IObservable<bool> VideoWasSaved { get; }
    IObservable<bool> VideoWasDeleted { get; }
    IObservable<string> VideoWasShared { get; }
    IObservable<GameplayRecordingFinishMenuController.RecordingPanels> VisiblePanel { get; }
    IObservable<GameplayRecordingFinishNotification.NotificationData> NotificationData { get; }

    void SaveRecordedVideo();
    void ShareRecordedVideo();
    void DiscardRecordedVideo();
    void StartDiscardAttempt();
    void CancelDiscardAttempt();

    /// <summary>The page's two panels: the video's options, and the confirmation of a discard.</summary>
    public enum RecordingPanels
    {
        DefaultPanel,
        DiscardPanel
    }
}
