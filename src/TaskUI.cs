/*
 * Base class for a task's panel. It holds the task, shows its lock and medal, colours the play
 * button and description, and leaves the type-specific Play to subclasses. Populate runs with
 * false from Initialize and with true from the task observable's callback, and only the latter can
 * start the first-completion celebration. That celebration plays the medal animation, waits one
 * second, then moves to the next task; for a mission's last task it instead ends the mission once
 * no advertisement page is visible and the panel is active.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public abstract class TaskUI : MonoBehaviour {
	
	public Text Description;
	public Button PlayButton;
	public Text PlayNotAvailableLabel;
	
	public Image Medal;
	public AnimateOnEnable MedalAnimation;
	
	public Image Lock;
	public AnimateOnEnable LockAnimation;
	
	ObservableReference<Task> taskProperty;
	
	/// <summary>
	/// Stays true from the populate that detects the first completion of the mission's last task
	/// until GoToNextTask uses it.
	/// </summary>
	private bool shouldShowMissionEnd;
	/// <summary>
	/// Set when the panel was inactive at the end of the medal delay, so OnEnable can replay the
	/// animation and resume the transition.
	/// </summary>
	private bool taskTransitionWasInterrupted;
	private bool firstTimeCompleted;

	public Task Task { get { return taskProperty.Value; } }

	public static event Action<string> TaskPlayStartedEvent;
	public static event Action<string> TaskFirstTimeCompletedEvent;
	
#region unity hooks
	protected virtual void Awake() {
		taskProperty = new ObservableReference<Task>(() => Populate(true));
	}

	void OnEnable() {
		if(taskTransitionWasInterrupted) {
			PlayMedalAnimation();
		}
	}
	
	protected virtual void OnDestroy() {
		taskProperty.Value = null;
	}
#endregion
	
	public virtual void Initialize(Task task) {
		taskProperty.Value = task;
		Populate(false);
	}
	
	protected virtual void Populate(bool showCompletionTransitionOnFirstCompletion) {
		// With no task, only the medal and lock are hidden; the play button and description keep
		// their previous state.
		if(Task == null) {
			Medal.gameObject.SetActive(false);
			Lock.gameObject.SetActive(false);
			return;
		}

		// The medal shows only for unlocked tasks that belong to a mission.
		Medal.gameObject.SetActive(!Task.IsLocked && Task.ParentMission != null);
		Lock.gameObject.SetActive(Task.IsLocked);

		//planned first time task completion celebration
		firstTimeCompleted = Task.IsCompleted 
							&& (Medal.sprite == SingletonBehaviour<MenuSpriteMap>.Instance.TaskUnlockedBadge  
							|| Medal.sprite == null) 
							&& showCompletionTransitionOnFirstCompletion;
		// firstTimeCompleted reads the medal sprite before the sprite is replaced below. A
		// completed task counts as new only while the medal still shows the unlocked badge or no
		// sprite, so once the completed badge is set, later populates no longer trigger it. This
		// order must be kept.
		shouldShowMissionEnd |= firstTimeCompleted && Task.ParentMission != null && Task.ParentMission.IsLastTask(Task);

		// update badge sprite
		Sprite badgeSprite = SingletonBehaviour<MenuSpriteMap>.Instance.TaskUnlockedBadge;
		// A task that is not completed keeps the unlocked badge. A completed task gets silver at 3
		// stars, gold at 4, and the done badge for any other count, such as 0, 1 or 2.
		if (Task.IsCompleted) {
			switch(Task.Stars) {
				case 3:  badgeSprite = SingletonBehaviour<MenuSpriteMap>.Instance.TaskSilverBadge; 	break;
				case 4:  badgeSprite = SingletonBehaviour<MenuSpriteMap>.Instance.TaskGoldBadge; 	break;
				default: badgeSprite = SingletonBehaviour<MenuSpriteMap>.Instance.TaskDoneBadge; 	break;
			}
		}
		Medal.sprite = badgeSprite;

		// planned first time task completion celebration animation
		if(firstTimeCompleted) {
			PlayMedalAnimation();
			if(TaskFirstTimeCompletedEvent != null) {
				TaskFirstTimeCompletedEvent(Task.Id);
			}
		}

		UpdatePlayButtonColor();
		UpdateDescriptionColor();
	}

	public virtual void WentOutOfView() {}

	private void UpdatePlayButtonColor() {
		// GetComponentInChildren also searches the button's own object. If no image is found, the
		// colour is left alone.
		Image buttonImage = PlayButton.GetComponentInChildren<Image>();
		if (buttonImage == null) {
			return;
		}
		
		// Gold depends on having 4 stars alone, not on IsCompleted.
		bool taskCompleted = Task.Stars == 4;
		Color32 dynaColor = taskCompleted ? Colors.Badges.Gold : Colors.Green;
		ButtonAnimator.ChangeGraphicColor(buttonImage, dynaColor);
	}

	private void UpdateDescriptionColor() {
		Description.color = Task.IsLocked ? Colors.Grey6 : Colors.White;
	}

	protected void EnablePlayButton(bool enable) {
		PlayButton.gameObject.SetActive(enable);
		PlayNotAvailableLabel.gameObject.SetActive(!enable);
	}
	
	/// <summary>
	/// Animate medal, and if not interrupted continue to next task (or end the mission)
	/// </summary>
	private void PlayMedalAnimation() {
		// The one-second delay runs on the shared CoroutineRunner, so disabling this panel does
		// not stop it. The callback then checks whether the panel was destroyed or is inactive.
		MedalAnimation.Play (() => CoroutineExtensions.SafelyStartDelayedCoroutine(SingletonBehaviour<CoroutineRunner>.Instance, 1f, 
			() => {
				if(this == null) { return; } //just in case

				// This resets to false when the panel is active, so only a later interruption
				// makes OnEnable replay the animation.
				taskTransitionWasInterrupted = !gameObject.activeInHierarchy;
				if(!taskTransitionWasInterrupted) {
					GoToNextTask();
				}
			}));
	}

	protected void PlayLockAnimation() {
		MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE);
		LockAnimation.Play();
	}
	
	private void GoToNextTask() {
		// Without a mission page instance nothing happens, and shouldShowMissionEnd stays set for
		// a later call.
		if(MenuPage<MissionMenuPage>.Instance == null) { return; }
		
		if(shouldShowMissionEnd) {
			// The mission is read before the flag is cleared and then passed to EndMission, which
			// runs later through SongRatingGiver.PostRoutine.
			Mission parentMission = Task.ParentMission;
			SongRatingGiver.PostRoutine(() => EndMission(parentMission));
			shouldShowMissionEnd = false;
		}
		else {
			MenuPage<MissionMenuPage>.Instance.GoToNextTaskToPlay(Task);
		}
	}
	
	private void EndMission(Mission mission) {
		// Running on the CoroutineRunner lets the wait go on while this panel is inactive. It
		// resumes only once the advertisement page is hidden and this panel is active in the
		// hierarchy.
		SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(MissionEndingRoutine(mission, () => !InterpolatedMenuPage<AdvertisementMenuPage>.Visible.Value && gameObject.activeInHierarchy));
	}
	
	private IEnumerator MissionEndingRoutine(Mission mission, System.Func<bool> shouldStartMissionTransitionFunc) {
		yield return new WaitUntil(shouldStartMissionTransitionFunc);
		
		MissionEndMenuPage.Show(mission, () => {
			// Skill-test missions skip the rating page; other missions show it after the mission
			// end page calls back.
			if(!mission.IsSkillTest) {
				RatingMenuPage.Show(mission);
			}
		});
		
		// hide mission dialog AFTER it showed up
		if (MenuPage<MissionMenuPage>.Instance != null) {
			MissionMenuPage.Hide();
		}
		
		// After ending current mission, we can begin the next one
		var nextMissionToPlay = Task.ParentMission.NextMissionToPlay;
		if(nextMissionToPlay != null) {
			nextMissionToPlay.Focus(false, true, null);
		}
	}
	
	public void OnPlayClicked() {
		// A null task skips the lock check and the analytics, but Play is still called.
		if(Task != null) {
			if(Task.IsLocked && !PrivarenSettings.DevelopmentMode) {
				PlayLockAnimation();
				return;
			}
		
			TaskAnalytics.TrackTaskStarted(Task);
		}
		Play();
	}
	
	protected void OnTaskPlayStarted() {
		OnTaskPlayStarted(Task.Id);
	}

	/// <summary>
	/// Public and static so that code without a panel can raise the play-started event with a task
	/// id.
	/// </summary>
	public static void OnTaskPlayStarted(string taskId) {
		if(TaskPlayStartedEvent != null) {
			TaskPlayStartedEvent(taskId);
		}
	}
	
	protected abstract void Play();
}
