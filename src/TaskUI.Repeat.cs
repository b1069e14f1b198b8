/*
 * Shows one task's medal, lock, play button and description, and drives what follows when a task
 * is first completed. Initialize stores the task and populates without animation, while the Retsec
 * built in Awake is handed a callback that populates with animation. When a completed task's medal
 * still shows the unlocked badge or nothing, the medal animation plays. Afterwards the mission
 * page either moves to the next task or, after the mission's last rated task, the mission-end flow
 * is queued. If the object was inactive at that point, OnEnable replays the animation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class TaskUI : MonoBehaviour
{
	public Text Description;

	public Button PlayButton;

	public Text PlayNotAvailableLabel;

	public Image Medal;

	public AnimateOnEnable MedalAnimation;

	public Image Lock;

	public AnimateOnEnable LockAnimation;

	private Retsec<Task> taskProperty;

	/// <summary>
	/// Accumulated with |= across Populate calls and cleared only by GoToNextTask once the
	/// mission-end action is queued.
	/// </summary>
	private bool shouldShowMissionEnd;

	/// <summary>
	/// Set when the post-animation callback finds the object inactive, so the next OnEnable
	/// restarts the medal sequence.
	/// </summary>
	private bool taskTransitionWasInterrupted;

	private bool firstTimeCompleted;

	public static event Action<Task> TaskPlayStartedEvent;

	public Task Task
	{
		get
		{
			return taskProperty.Value;
		}
	}

	protected virtual void Awake()
	{
		taskProperty = new Retsec<Task>(() => Populate(true));
	}

	private void OnEnable()
	{
		if (taskTransitionWasInterrupted)
		{
			PlayMedalAnimation();
		}
	}

	protected virtual void OnDestroy()
	{
		taskProperty.Value = null;
	}

	public virtual void Initialize(Task aTask)
	{
		taskProperty.Value = aTask;
		// Passing false means a task that is already completed shows its badge without triggering
		// the animation or the next-task flow.
		Populate(false);
	}

	protected virtual void Populate(bool playAnimation)
	{
		if (Task == null)
		{
			// With no task assigned, a running stage falls back to the rating prompter's current
			// task; otherwise both icons are hidden and nothing else is updated.
			if (MissionManager.IsStageRunning)
			{
				taskProperty.Value = RatingPrompter.CurrentTask;
			}
			else
			{
				Medal.gameObject.SetActive(value: false);
				Lock.gameObject.SetActive(value: false);
				return;
			}
		}
		Medal.gameObject.SetActive(!Task.IsLocked && Task.ParentMission != null);
		Lock.gameObject.SetActive(Task.IsLocked);
		// During a running stage the repository's copy of the task, when it holds one, supplies
		// completion and stars in place of the task's own values.
		bool flag = MissionManager.IsStageRunning && MissionManager.TaskRepository.Contains(Task);
		bool flag2 = flag ? MissionManager.TaskRepository.Get(Task).IsCompleted : Task.IsCompleted;
		// The medal still showing the unlocked badge (or no sprite) means it has not yet shown
		// completion, so this is the first completion seen by this widget.
		firstTimeCompleted = flag2 && ((Medal.sprite == MenuSpriteMap.Instance.TaskUnlockedBadge) || (Medal.sprite == null)) && playAnimation;
		shouldShowMissionEnd |= (firstTimeCompleted && Task.ParentMission != null && Task.ParentMission.IsLastRatedTask(Task));
		Sprite sprite = MenuSpriteMap.Instance.TaskUnlockedBadge;
		// Stars choose the badge only when completed: 4 gives gold, 3 silver, any other count such
		// as 2 the plain done badge; an incomplete task keeps the unlocked badge.
		int num = (flag ? MissionManager.TaskRepository.Get(Task).MinStars.Value : Task.Stars);
		if (flag2)
		{
			switch (num)
			{
			case 4:
				sprite = MenuSpriteMap.Instance.TaskGoldBadge;
				break;
			case 3:
				sprite = MenuSpriteMap.Instance.TaskSilverBadge;
				break;
			default:
				sprite = MenuSpriteMap.Instance.TaskDoneBadge;
				break;
			}
		}
		Medal.sprite = sprite;
		if (firstTimeCompleted)
		{
			PlayMedalAnimation();
		}
		UpdatePlayButtonColor();
		UpdateDescriptionColor();
	}

	public virtual void WentOutOfView()
	{
	}

	private void UpdatePlayButtonColor()
	{
		Image componentInChildren = PlayButton.GetComponentInChildren<Image>();
		if (!(componentInChildren == null))
		{
			bool hasGoldStars = Task.HasGoldStars;
			Color32 changedColor = (hasGoldStars ? Types.Accent.Gold : Types.Green);
			ButtonAnimator.ChangeGraphicColor(componentInChildren, changedColor);
		}
	}

	private void UpdateDescriptionColor()
	{
		Description.color = (Task.IsLocked ? Types.Grey6 : Types.White);
	}

	protected void EnablePlayButton(bool bEnable)
	{
		PlayButton.gameObject.SetActive(bEnable);
		PlayNotAvailableLabel.gameObject.SetActive(!bEnable);
	}

	private void PlayMedalAnimation()
	{
		MedalAnimation.Play(delegate
		{
			// After the animation callback, a second callback is scheduled with CoroutineRunner.Do
			// and 1f before moving on.
			SingletonBehaviour<CoroutineRunner>.Instance.Do(1f, delegate
			{
				// Unity's overloaded equality makes a destroyed component compare equal to null,
				// so a widget destroyed in the meantime does nothing.
				if (this == null)
				{
					return;
				}
				taskTransitionWasInterrupted = !base.gameObject.activeInHierarchy;
				if (!taskTransitionWasInterrupted)
				{
					GoToNextTask();
				}
			});
		});
	}

	protected void PlayLockAnimation()
	{
		Sounds.PlaySound(Sounds.SoundType.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
		LockAnimation.Play(null);
	}

	private void GoToNextTask()
	{
		if (!(MenuPage<MissionMenuPage>.Instance == null))
		{
			if (shouldShowMissionEnd)
			{
				// The mission is captured now so the queued action ends this mission even if the
				// task changes before the queue runs it.
				Mission mission = Task.ParentMission;
				Action action = delegate
				{
					EndMission(mission);
				};
				UIActionQueue.Enqueue(action);
				shouldShowMissionEnd = false;
			}
			else
			{
				MenuPage<MissionMenuPage>.Instance.GoToNextTaskToPlay(Task);
			}
		}
	}

	private void EndMission(Mission mission)
	{
		((MonoBehaviour)SingletonBehaviour<CoroutineRunner>.Instance).StartCoroutine(MissionEndingRoutine(mission, () => !MenuPage<AdvertisementMenuPage>.Visible.Value && base.gameObject.activeInHierarchy));
	}

	private IEnumerator MissionEndingRoutine(Mission mission, Func<bool> showConditions)
	{
		// Waits until no advertisement page is visible and this widget is active in the hierarchy.
		yield return new WaitUntil(showConditions);
		SimpleMenuPage<MissionMenuPage>.Hide();
		// The rating page follows the mission-end page for every mission except skill tests.
		MissionEndMenuPage.Show(mission, delegate
		{
			if (!mission.IsSkillTest)
			{
				RatingMenuPage.Show(mission, null);
			}
		});
		Mission nextMissionToPlay = Task.ParentMission.NextMissionToPlay;
		if (nextMissionToPlay != null)
		{
			nextMissionToPlay.AddTimeline(sendPrepareEvent: false, playSkillTestInfoAnimation: true);
		}
	}

	public void OnPlayClicked()
	{
		// Locked tasks only play the lock feedback, except in development mode; a null task falls
		// through to Play.
		if (Task != null && Task.IsLocked && !DebugSettings.DevelopmentMode)
		{
			PlayLockAnimation();
		}
		else
		{
			Play();
		}
	}

	protected void OnTaskPlayStarted()
	{
		OnTaskPlayStarted(Task);
	}

	public static void OnTaskPlayStarted(Task task)
	{
		// The event is null when nothing has subscribed, so it is checked before invoking.
		if (TaskUI.TaskPlayStartedEvent != null)
		{
			TaskUI.TaskPlayStartedEvent(task);
		}
	}

	protected virtual void Play()
	{
		MissionUtility.StartSellingMission(Task, MusicMode.Normal);
	}
}
