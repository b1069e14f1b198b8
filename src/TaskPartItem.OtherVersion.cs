/*
 * Shows one numbered part of a task in a part list and plays the task from that part when chosen.
 * The guided-lesson state arrives by Zenject injection and decides whether playback counts as
 * started from a guided lesson.
 */
using Zenject;

public class TaskPartItem : PartItem<Privaren.Models.Task>
{
    private GuidedLessonState guidedLessonState;

    /// <summary>
    /// Zenject calls this at injection. Play reads guidedLessonState, so injection must happen
    /// before an item is played.
    /// </summary>
    [Inject]
    public void InjectDependencies(GuidedLessonState guidedLessonState)
    {
        this.guidedLessonState = guidedLessonState;
    }

    public void Initialize(Privaren.Models.Task task, int partIndex, int? currentPartIndex, bool startSelected = false, float itemPosition = 0f)
    {
        // Index 0 is labelled "Part 1", index 2 "Part 3".
        Label.text = "Part " + (partIndex + 1);
        Populate(task, partIndex, currentPartIndex, startSelected, itemPosition);
    }

    protected override void Play()
    {
        // The WasStartedFromGuidedLesson flag makes PlayTask's video path skip the rating menu.
        TaskExtensions.PlayTask(Item, new UserGameplayConfiguration
        {
            Part = PartIndex,
            WasStartedFromGuidedLesson = guidedLessonState.IsStageRunning
        }, null);
    }
}
