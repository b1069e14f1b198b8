/*
 * Base for menu pages that run one daily lesson stage, taking the current stage in Awake. It
 * pauses the stage's progress whenever the page is disabled and resumes it on enable or close. It
 * rate-limits the skip button, and on each re-enable it either returns to the lesson menu or
 * refreshes. When a task starts, it watches only that task's completion and hands updates to the
 * subclass's EvalProgress.
 */
using System.Collections;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

public abstract class DailyLessonStageMenuPage<T> : SimpleMenuPage<T> where T : DailyLessonStageMenuPage<T>
{
    public DailyLessonProgressDisplay ProgressDisplay;
    public Button SkipButton;

    protected DailyLessonStage stage;
    protected System.IDisposable resumeSubscription;
    protected System.IDisposable taskCompletionSubscription;
    protected AsyncReactiveCommand skipCommand;

    private DailyLessonBackground background;

    public abstract void OnSkipClicked();

    protected abstract void Feed();

    protected abstract void Populate();

    protected abstract void Refresh(bool animated);

    protected abstract void EvalProgress(Task task, DailyLessonTaskCompletion progress);

    protected override void Awake()
    {
        base.Awake();
        stage = DailyLesson.CurrentStage;
        background = Background.GetComponent<DailyLessonBackground>();
        background.UpdateColor(stage.Color, false);
        resumeSubscription = this.OnDisableAsObservable().Subscribe(_ => stage.Progress.Pause(false));
        skipCommand = new AsyncReactiveCommand();
        // The command stays non-executable for 1.5 s after each click, which blocks repeated
        // skips.
        skipCommand.BindToOnClick(SkipButton, _ =>
        {
            OnSkipClicked();
            return Observable.Timer(System.TimeSpan.FromSeconds(1.5)).AsUnitObservable();
        });
    }

    protected virtual IEnumerator Start()
    {
        yield return new WaitForEndOfFrame();
        Populate();
        Refresh(false);
        // Start runs after the first OnEnable, so this handler fires only on later re-enables,
        // such as coming back from play.
        this.OnEnableAsObservable().Subscribe(_ =>
        {
            stage.Progress.Resume();
            if (stage.IsCompleted.Value || stage.RequiresPathSelection.Value)
            {
                ReturnToLesson();
                return;
            }
            Refresh(true);
        }).AddTo(this);
    }

    /// <summary>A task of this stage was started (by its id, as TaskUI tells it).</summary>
    protected void OnTaskStarted(string taskId)
    {
        // Ids not found among this stage's tasks are ignored.
        Task task = stage.Tasks.FirstOrDefault(t => t.Id == taskId);
        if (task != null)
        {
            OnTaskStarted(task);
        }
    }

    protected virtual void OnTaskStarted(Task task)
    {
        // Disposing first means only the most recently started task's updates are evaluated.
        Disposable.SafeDispose(ref taskCompletionSubscription);
        taskCompletionSubscription = DailyLesson.TaskRepository.GetCompletion(task).Updating.Subscribe(progress =>
        {
            // Updates that arrive after the stage is completed, or while it needs a path choice,
            // are dropped.
            if (!stage.IsCompleted.Value && !stage.RequiresPathSelection.Value)
            {
                EvalProgress(task, progress);
            }
        }).AddTo(this);
        MissionManager.CurrentTask = task;
        Mission mission = task.ParentMission;
        if (mission != null)
        {
            MissionManager.CurrentMission = mission;
            // Keeps each mission id in the list at most once.
            if (!DailyLesson.LessonMetrics.PlayedMissionIds.Contains(mission.Id))
            {
                DailyLesson.LessonMetrics.PlayedMissionIds.Add(mission.Id);
            }
        }
        stage.UpdateCurrentTask(task);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MissionManager.Clear();
    }

    protected override void Close()
    {
        base.Close();
        Disposable.SafeDispose(ref resumeSubscription);
        // Resuming after the pause-on-disable subscription is disposed leaves the stage running,
        // even if closing disabled the page.
        stage.Progress.Resume();
    }

    protected static void ReturnToLesson()
    {
        if (MenuPage<T>.Instance != null)
        {
            MenuPage<T>.Instance.Close();
        }
        DailyLessonMenuPage.Show();
    }
}
