/// <summary>
/// The stages of the running daily lesson, as the song screens see them.
/// </summary>
public static class DailyLessonStageCollection
{
    /// <summary>A song has ended: the running stage stops its clock until its next task starts.</summary>
    public static void OnSongEnded()
    {
        if (DailyLesson.IsStageRunning && DailyLesson.CurrentStage != null)
        {
            DailyLesson.CurrentStage.UpdateProgress();
        }
    }
}
