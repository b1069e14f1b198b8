/*
 * Shows the current stage's tasks as snapping slides and moves to the newest task once the shown
 * one is done. A completed latest task fetches more tasks and refreshes. A successful skip
 * repopulates and jumps straight to the latest task.
 */
using UniRx;
using UniRx.Triggers;

public class DailyLessonStageCarouselMenuPage : DailyLessonStageMenuPage<DailyLessonStageCarouselMenuPage>
{
    public TaskSnappingScrollView Slides;

    public override void OnSkipClicked()
    {
        if (!stage.SkipLatestTaskIfPossible())
        {
            return;
        }
        Populate();
        OnRefresh(true, true);
    }

    protected override void Awake()
    {
        base.Awake();
        TaskUI.TaskPlayStartedEvent += OnTaskStarted;
        // Re-evaluated every frame. With 5 tasks, the slides are on their last page at page 4.
        UniRx.IObservable<bool> isOnLastPage = this.UpdateAsObservable()
            .Select(_ => Slides.CurrentPage == stage.Tasks.Count - 1);
        // The skip button shows only while the user can skip, the skip command is idle and outside
        // its 1.5 s cooldown, and the last page is shown.
        Observable.CombineLatest(stage.CanUserSkip, skipCommand.CanExecute, isOnLastPage,
                (canUserSkip, canExecute, onLastPage) => canUserSkip && canExecute && onLastPage)
            .Subscribe(SkipButton.gameObject.SetActive)
            .AddTo(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unsubscribing from the static event stops it from calling a destroyed page.
        TaskUI.TaskPlayStartedEvent -= OnTaskStarted;
    }

    protected override void Feed()
    {
        stage.UpdateTasks();
        Populate();
    }

    protected override void Populate()
    {
        Slides.Clear();
        Slides.AddRange(stage.Tasks.AsSafeEnumerable());
    }

    protected override void Refresh(bool animated)
    {
        if (animated)
        {
            CoroutineExtensions.SafelyStartDelayedCoroutine(this, 0.25f, () => OnRefresh(animated, false));
        }
        else
        {
            OnRefresh(animated, false);
        }
    }

    protected override void EvalProgress(Task task, DailyLessonTaskCompletion progress)
    {
        if (!progress.IsCompleted)
        {
            return;
        }
        stage.CompleteTask(task);
        if (task.Id == stage.LatestTask.Id)
        {
            Feed();
            Refresh(true);
        }
    }

    private void OnRefresh(bool animated, bool force = false)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        // Indexes stage.Tasks by the current page, so the slides and the task list must stay the
        // same length.
        if (force || DailyLesson.TaskRepository.GetCompletion(stage.Tasks[Slides.CurrentPage]).IsCompleted)
        {
            Slides.NavigateToPage(stage.LatestTaskIndex, animated);
        }
    }
}
