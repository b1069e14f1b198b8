using UniRx;

/// <summary>
/// The playtime of the free lessons as the gameplay sees it: whether feedback is shown to the
/// user now, and the restart of the current lesson's day. AdLessonController keeps it.
/// </summary>
public interface IPlaytimeManager
{
    ReadOnlyReactiveProperty<bool> ShowFeedbackToUser { get; }

    void UpdateCurrentLessonStartDay();
}
