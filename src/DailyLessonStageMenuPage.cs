/*
 * Shows the current daily lesson stage's tasks as slides and keeps them in step with the stage's
 * progress. Awake binds the stage, subscribes to static events (first-time task completion for the
 * Learn stage, song finish for other stages) and wires the skip button. Completion events advance
 * the stage, set repopulateOnRefresh and call Refresh, which after an optional delay rebuilds the
 * slides once and moves to the latest task. A finished stage or one out of content sends the user
 * back to the lesson menu.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UniRx.Operators;
using UnityEngine;
using UnityEngine.UI;

public class DailyLessonStageMenuPage : TaskListMenuPage<DailyLessonStageMenuPage>
{
	public DailyLessonProgressDisplay ProgressDisplay;
	public Image CompletionRateSliderFill;
	public Button SkipButton;

	private DailyLessonStage stage;
	private IDisposable resumeSubscription;

	/// <summary>
	/// Starts true so the first refresh builds the slides; set again whenever the task list may
	/// have changed, and cleared once the slides are rebuilt.
	/// </summary>
	private bool repopulateOnRefresh = true;

	static CombineLatestFunc<bool, bool, bool, bool> all;

	public void OnSkipClicked()
	{
	    // The skip result is stored in repopulateOnRefresh, so a successful skip rebuilds the
	    // slides and navigates at once with no delay, while a failed skip leaves it false.
	    if(repopulateOnRefresh = stage.SkipLatestTaskIfPossible())
        {
            OnRefreshed(true); 
        }
	} 

	protected override void Awake()
	{
		base.Awake();

		TaskUI.TaskPlayStartedEvent += TaskUI_TaskPlayStartedEvent;

		this.stage = DailyLesson.CurrentStage;

		heading.text = stage.Title.ToUpper();
		CompletionRateSliderFill.color = stage.Color;

		if(stage.Key == DailyLessonKey.Learn)
		{
            TaskUI.TaskFirstTimeCompletedEvent += TaskUI_TaskFirstTimeCompletedEvent;
		}
		else
		{
			SongEndMenuPage.SongFinishedEvent += SongEndMenuPage_SongFinishedEvent;
		}

        stage.Progress.Completion.Subscribe(this.progressIndicator.SetProgressPercentage).AddTo(this);

        // Each time the open page is disabled, UpdateIntroduced runs; Close disposes this first.
        this.resumeSubscription = this.OnDisableAsObservable().Subscribe(_ => stage.UpdateIntroduced());
        
        if(stage.SupportsContentSkipping.Value)
        {
            var skipCmd = new AsyncReactiveCommand();
            skipCmd.BindToOnClick(SkipButton, _ => 
            {
                OnSkipClicked();
                // The 1.5-second timer keeps the command busy, so CanExecute stays false and the
                // button stays hidden for that time, blocking repeated skips.
                return Observable.Timer(TimeSpan.FromSeconds(1.5)).AsUnitObservable();
            });

            // Checked every frame; true only while the shown slide is the last task, e.g. slide 4
            // of 5 tasks.
            var lastTask = this.UpdateAsObservable().Select(_ => slides.CurrentPage == stage.Tasks.Count - 1);

            stage.CanUserSkip.CombineLatest(skipCmd.CanExecute, lastTask, (x, y, z) => x && y && z)
                 .Subscribe(SkipButton.gameObject.SetActive)
                 .AddTo(this);

            return;
        }

        SkipButton.gameObject.SetActive(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		TaskUI.TaskPlayStartedEvent -= TaskUI_TaskPlayStartedEvent;
		TaskUI.TaskFirstTimeCompletedEvent -= TaskUI_TaskFirstTimeCompletedEvent;
		// Both handlers are removed whichever one was added; removing a handler that is not
		// attached has no effect in C#.
		SongEndMenuPage.SongFinishedEvent -= SongEndMenuPage_SongFinishedEvent;

		MissionManager.Clear();
	}

	protected override void Open()
	{
		base.Open();

		if (stage.Key == DailyLessonKey.Learn)
		{
            // A completed latest task means new tasks may be due, so the list is updated before
            // checking whether content ran out.
            if (stage.LatestTask.IsCompleted)
            {
                repopulateOnRefresh = stage.UpdateTasks();
            }
            
			if (stage.RanOutOfContent.Value)
			{
				ReturnToLesson();
				return;
			}

			MissionManager.CurrentTask = stage.LatestTask;
		}

		Refresh(false);
	}

	protected override void Close()
	{
		base.Close();

		// Disposed on close so disabling the closed page no longer calls UpdateIntroduced, leaving
		// the UpdateProgress below in effect.
		Disposable.SafeDispose(ref resumeSubscription);
		stage.UpdateProgress();
	}

	static void ReturnToLesson()
	{
		if (DailyLessonStageMenuPage.Instance != null)
		{
			DailyLessonStageMenuPage.Instance.Close();
		}

		DailyLessonMenuPage.Show();
	}

	void OnEnable()
	{
        stage.UpdateProgress();

        if (stage.IsCompleted.Value)
		{
			ReturnToLesson();
			return;
		}

		Refresh(true);
	}

    void Refresh(bool animateTransition)
    {
        if(animateTransition)
        {
            // Learn waits 1 second and other stages 0.25 seconds before navigating.
            this.DelayedCall((stage.Key == DailyLessonKey.Learn) ? 1 : 0.25f, ()=> OnRefreshed(animateTransition));
        }
        else
        {
            OnRefreshed(animateTransition);
        }
    }

	void OnRefreshed(bool animateTransition)
	{
        // A delayed call can land after the page was disabled; nothing is done then.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        if(repopulateOnRefresh)
        {
            Populate(stage.Tasks.AsSafeEnumerable());
            repopulateOnRefresh = false;
        }

		slides.NavigateToPage(stage.LatestTaskIndex, animateTransition);
	}

	void TaskUI_TaskPlayStartedEvent(string obj)
	{
		if(stage.LatestTask.ParentMission != null)
		{
            MissionManager.CurrentMission = stage.LatestTask.ParentMission;
            MissionManager.CurrentTask = stage.LatestTask;
		}

		stage.UpdateIntroduced();
	}

	void SongEndMenuPage_SongFinishedEvent(string songID, bool passed)
	{
		if (passed)
		{
			EvalProgress(songID);
            stage.MarkTaskComplete(songID);
		}
	}

    void TaskUI_TaskFirstTimeCompletedEvent(string obj)
    {
        EvalProgress(obj);
        stage.MarkTaskComplete(obj);
    }

    void EvalProgress(string completedId)
	{
        // Only completing the current latest task advances the stage, and only while it is neither
        // completed nor waiting for a path choice. Both handlers call this before
        // MarkTaskComplete.
        if(completedId != stage.LatestTask.Id || stage.IsCompleted.Value || stage.RequiresPathSelection.Value)
        {
            return;
        }

        repopulateOnRefresh = stage.UpdateTasks();
        
        if (this.gameObject.activeInHierarchy)
        {
            Refresh(true);
        }
	}
        
}
