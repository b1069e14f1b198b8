/*
 * Shows one guided mission as a two-panel menu page: the left panel has the title, description,
 * progress slider, time estimate and learnings, and the right panel has one view per task. The
 * mission is held in an observable property whose callback, AutoPlayOrUpdate, either launches the
 * next task during auto-play or rebuilds the UI through UpdateUI. UpdateGuidedMissionState
 * compares the completion rate with the slider's current value to pick one of three layouts: in
 * progress, the one-off finish screen, or the post-finish gold-star screen. ShowInstance must run
 * first, because it sets the mission, loads the genre background and marks the page initialized,
 * and OnEnable only refreshes after that. Voiceovers fire when the completion rate has risen since
 * the last refresh, which the page detects by keeping previous-rate snapshots. Multi-touch is
 * turned off while the page is enabled and restored when it is disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using SoftMasking;
using UniRx;
using Privaren.Models;
using Zenject;

/// <summary>
/// A single page instance is reached through MenuPage&lt;GuidedMissionMenuPage&gt;.Instance, and
/// the static Show methods create it through the base class.
/// </summary>
public class GuidedMissionMenuPage : AnimatedMenuPage<GuidedMissionMenuPage>
{
	/// <summary>
	/// Normal covers an incomplete mission. FinishMission is the celebration screen, reached only
	/// when completion hits 1 on an already initialized page that was in Normal. PostFinishMenu
	/// follows it and is the state for collecting gold stars.
	/// </summary>
	private enum MenuState
	{
		Normal,
		FinishMission,
		PostFinishMenu
	}

	/// <summary>
	/// Chosen by ShowBackground from whether a genre texture was loaded.
	/// </summary>
	private enum BackgroundState
	{
		Normal,
		DynamicImages
	}

	private const float HighlightTaskSize = 1.2f;

	private const float HighlightTaskDuration = 1f;

	private const float PlayButtonFadeInDuration = 0.6f;

	[Header("Sprites")]
	public Sprite Lock;

	public Sprite GoldMedal;

	[Header("Base")]
	public Fader Layout;

	public Fader LoadingIndicator;

	public GameObject BottomButtons;

	public Text PlayButtonText;

	public GameObject PlayButton;

	public CanvasGroup PlayButtonCanvasGroup;

	public CanvasGroup TaskButtonsCanvasGroup;

	public DynamicMissionBackground DynamicMissionBackground;

	public DailyLessonBackground ColoredBackground;

	public GameObject FinishMissionEmitter;

	public GameObject CompleteMissionEmitter;

	[Header("Left References")]
	public Text LeftMenuHeader;

	public Image GoldTitleMedal;

	public AnimatedSlider ProgressSlider;

	public Image ProgressSliderFiller;

	public Text LeftMenuDescription;

	public GameObject TimeEstimate;

	public AnimatedNumberDisplay TimeEstimateDisplay;

	public Text LeftLockedText;

	public RectTransform LearningsContainer;

	public MissionEndMenuPageItem LearningPrefab;

	public CanvasGroup LeftBackgroundFader;

	[Header("Right References")]
	public Transform RightContentContainer;

	public GuidedMissionTaskView GuidedMissionTaskViewPrefab;

	public LicensedSongTaskView LicensedSongTaskViewPrefab;

	public GameObject GuidedMissionHint;

	public Text HintText;

	[SerializeField]
	private ScrollRect taskListScrollRect;

	[SerializeField]
	private Scrollbar taskListScrollbar;

	[SerializeField]
	private SoftMask softMask;

	/// <summary>
	/// Static, so it is shared by every instance: it holds the URL of the last genre texture shown,
	/// which is used to cancel a pending uncached request when a different image arrives.
	/// </summary>
	private static string cachedImageUrl;

	/// <summary>
	/// True when completion reached 1 but the slider had not yet shown it; Close reads it to decide
	/// whether to launch the next mission.
	/// </summary>
	private bool firstTimeFinish;

	/// <summary>
	/// Makes the guitar completion popup appear at most once per page instance.
	/// </summary>
	private bool missionCompleted;

	private MenuState menuState;

	private Genre activeGenre;

	private bool menuHasBeenInitialized;

	private bool isAutoPlayMissionRequested;

	/// <summary>
	/// Index of the task last launched from this page; it stays null until something is played, and
	/// both auto-play and the task highlight depend on it.
	/// </summary>
	private int? lastPlayedTask;

	/// <summary>
	/// While set, it stops UpdateGuidedMissionState from replacing FinishMission with
	/// PostFinishMenu; OnDisable clears it.
	/// </summary>
	private bool isShowingFinishMissionUI;

	/// <summary>
	/// Snapshot refreshed at the end of each UpdatePageComponents; PlayVoiceovers compares the
	/// current rate against it.
	/// </summary>
	private float previousMissionCompletionRate;

	private float previousGoldProgress;

	private IEnumerator highlightNextTaskAnimation;

	private bool isMultiTouchEnabledByDefault;

	private ObservableProperty<Mission> missionProperty;

	private ProfileManager profileManager;

	/// <summary>
	/// Holds the task-list scroll subscriptions; Populate clears it on every rebuild and OnDestroy
	/// disposes it.
	/// </summary>
	private readonly CompositeDisposable scrollingDisposables = new CompositeDisposable();

	private List<GuidedMissionTaskView> taskList = new List<GuidedMissionTaskView>();

	private List<MissionEndMenuPageItem> learningsList = new List<MissionEndMenuPageItem>();

	private GuidedMissionSounds sounds = new GuidedMissionSounds();

	/// <summary>
	/// Auto-play needs all three: a mission, a mission that allows it, and a caller that asked for
	/// it in Show.
	/// </summary>
	private bool IsInAutoPlayMission
	{
		get
		{
			return Mission != null && Mission.IsAutoPlayable && isAutoPlayMissionRequested;
		}
	}

	public Mission Mission
	{
		get
		{
			return missionProperty.Value;
		}
	}

	/// <summary>
	/// Set from outside the page; UpdateCurrentTaskIndicator reads it to choose the move-to-next
	/// animation, and OnEnable resets it after refreshing.
	/// </summary>
	public bool TaskRecentlyCompleted { get; set; }

	[Inject]
	public void InjectDependencies(ProfileManager profileManager)
	{
		this.profileManager = profileManager;
	}

	/// <summary>
	/// The property is created here, so Mission can be read from Awake onward; its callback is
	/// AutoPlayOrUpdate.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		missionProperty = new ObservableProperty<Mission>(AutoPlayOrUpdate);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		missionProperty.Value = null;
		scrollingDisposables.Dispose();
		GameData.OnGuidedMissionViewDestroyed();
	}

	/// <summary>
	/// Closing during the finish screen, or after a first-time finish that was never shown, starts
	/// the next mission. PlayMission resets both conditions before its own Close so the next
	/// mission is not started twice.
	/// </summary>
	protected override void Close()
	{
		base.Close();
		if (menuState == MenuState.FinishMission || (menuState == MenuState.PostFinishMenu && firstTimeFinish))
		{
			Mission nextMissionToPlay = Mission.NextMissionToPlay;
			if (nextMissionToPlay != null)
			{
				nextMissionToPlay.Play(false, true, null);
			}
		}
	}

	/// <summary>
	/// Refreshes only when ShowInstance has already run, because a first enable has no mission yet.
	/// </summary>
	private void OnEnable()
	{
		if (menuHasBeenInitialized)
		{
			UpdatePageComponents();
			TaskRecentlyCompleted = false;
		}
		isMultiTouchEnabledByDefault = Input.multiTouchEnabled;
		Input.multiTouchEnabled = false;
	}

	/// <summary>
	/// When the finish screen was up, the slider goes back to 0 and the flag is cleared. On the
	/// next refresh the state then moves from FinishMission to PostFinishMenu while firstTimeFinish
	/// stays true, so Close still launches the next mission.
	/// </summary>
	private void OnDisable()
	{
		if (highlightNextTaskAnimation != null)
		{
			StopCoroutine(highlightNextTaskAnimation);
		}
		highlightNextTaskAnimation = null;
		if (menuState == MenuState.FinishMission)
		{
			isShowingFinishMissionUI = false;
			ProgressSlider.SetValue(0f, false);
			CompleteMissionEmitter.gameObject.SetActive(false);
			FinishMissionEmitter.gameObject.SetActive(false);
		}
		sounds.Stop();
		Input.multiTouchEnabled = isMultiTouchEnabledByDefault;
	}

	/// <summary>
	/// During auto-play, a completed last task sends the page straight into the next task with the
	/// intro skipped, and the UI refresh is skipped. If the current task index has not moved past
	/// the last played task, auto-play is switched off.
	/// </summary>
	private void AutoPlayOrUpdate()
	{
		if (IsInAutoPlayMission && lastPlayedTask.HasValue)
		{
			if (Mission.GetTaskAtIndex(lastPlayedTask.Value).IsCompleted && Mission.IsAutoPlayable)
			{
				PlayNextTask(VocabularyType.SkipIntro);
				return;
			}
			if (Mission.GetCurrentTaskIndex() == lastPlayedTask.Value)
			{
				isAutoPlayMissionRequested = false;
			}
		}
		UpdateUI();
	}

	public static void Show(Mission mission, bool playNextAutomatically = false)
	{
		CreateInstance(null).ShowInstance(mission, playNextAutomatically);
	}

	/// <summary>
	/// Looks the mission up in the current syllabus; an unknown name only logs a warning.
	/// </summary>
	public static void Show(string missionDidName, bool playNextAutomatically = false)
	{
		Mission missionWithDid = GameData.CurrentSyllabus.GetMissionWithDid(missionDidName);
		if (missionWithDid == null)
		{
			Debug.LogWarningFormat("[GuidedMissionMenuPage] Couldn't get mission {0} from current Syllabus", missionDidName);
			return;
		}
		Show(missionWithDid, playNextAutomatically);
	}

	public static void Hide()
	{
		if (!(MenuPage<GuidedMissionMenuPage>.Instance == null))
		{
			MenuPage<GuidedMissionMenuPage>.Instance.Close();
		}
	}

	/// <summary>
	/// The slider doubles as the record of what has already been shown. Example: the slider at 0.8
	/// and completion now 1 on an initialized Normal page gives FinishMission. Before
	/// initialization, or from any other state, a finished mission becomes PostFinishMenu, unless
	/// the finish screen is still showing.
	/// </summary>
	private void UpdateGuidedMissionState()
	{
		if (Mission.CompletionRate < 1f)
		{
			menuState = MenuState.Normal;
		}
		else if (Mission.CompletionRate >= 1f)
		{
			float num = ProgressSlider.value;
			// The slider is used as the record of what has been shown. A slider still below the
			// completion rate counts as a finish not yet displayed.
			firstTimeFinish = num < Mission.CompletionRate && Mission.CompletionRate >= 1f;
			if (firstTimeFinish && menuHasBeenInitialized && menuState == MenuState.Normal)
			{
				menuState = MenuState.FinishMission;
				isShowingFinishMissionUI = true;
			}
			else if (!isShowingFinishMissionUI)
			{
				menuState = MenuState.PostFinishMenu;
			}
		}
	}

	/// <summary>
	/// Order matters here. The mission is recorded as current only if it is unlocked. The
	/// previous-rate snapshots are taken before the first refresh so that opening the page plays no
	/// voiceover. menuHasBeenInitialized is set only after UpdateUI, so InitPage runs exactly once.
	/// </summary>
	private void ShowInstance(Mission mission, bool playNextAutomatically = false)
	{
		if (!mission.IsLocked)
		{
			GameData.CurrentMission = mission;
			if (mission.CompletionRate < 1f)
			{
				CurrentGameState.MarkStartedMission(mission);
			}
			UserData.LastMissionClicked = mission.Id;
		}
		missionProperty.Value = mission;
		previousMissionCompletionRate = Mission.CompletionRate;
		previousGoldProgress = GetGoldProgress();
		UpdateGuidedMissionState();
		isAutoPlayMissionRequested = playNextAutomatically;
		activeGenre = GameManager.Genre;
		if (mission.GetGenreImage(activeGenre) != null)
		{
			Layout.Hide();
			LoadingIndicator.Show();
			BottomButtons.SetActive(false);
			// The layout stays hidden behind the loading indicator until the genre texture
			// arrives; a null texture falls back to the coloured background.
			ImageLoader.LoadTextureAsync(mission.GetGenreImage(activeGenre).ImageUrl, delegate(Texture2D tex)
			{
				// Unity's overloaded equality makes this true once the page object has been
				// destroyed, so a late callback touches nothing.
				if (!(this == null))
				{
					Layout.Show();
					LoadingIndicator.Hide();
					BottomButtons.SetActive(true);
					if (tex == null)
					{
						ShowBackground();
					}
					else
					{
						// A different image replaces the one loaded before, so the earlier URL's
						// uncached request is cancelled before the new URL is remembered.
						if (!string.IsNullOrEmpty(cachedImageUrl) && mission.GetGenreImage(activeGenre).ImageUrl != cachedImageUrl)
						{
							ImageLoader.CancelMostRecentUncachedRequest(cachedImageUrl);
						}
						cachedImageUrl = mission.GetGenreImage(activeGenre).ImageUrl;
						ShowBackground(tex);
					}
				}
			}, false);
		}
		else
		{
			Layout.Show();
			ShowBackground();
		}
		UpdateUI();
		Open();
		menuHasBeenInitialized = true;
		if (isAutoPlayMissionRequested && Mission.IsAutoPlayable)
		{
			PlayNextTask(VocabularyType.SkipIntro);
		}
	}

	/// <summary>
	/// With an image, the left panel is dimmed to 0.75 straight away when locked or finished.
	/// Otherwise it fades to 0.35 over 1 s after a 0.2 s delay.
	/// </summary>
	private void ShowBackground(Texture2D tex = null)
	{
		BackgroundState backgroundState = ((!(tex != null)) ? BackgroundState.Normal : BackgroundState.DynamicImages);
		DynamicMissionBackground.SetTexture(tex);
		switch (backgroundState)
		{
		case BackgroundState.DynamicImages:
			DynamicMissionBackground.gameObject.SetActive(true);
			ColoredBackground.gameObject.SetActive(false);
			if (menuState != MenuState.Normal || Mission.IsLocked)
			{
				LeftBackgroundFader.alpha = 0.75f;
				break;
			}
			LeftBackgroundFader.DOFade(0.35f, 1f).SetEase(Ease.OutSine).SetDelay(0.2f);
			break;
		case BackgroundState.Normal:
			DynamicMissionBackground.gameObject.SetActive(false);
			ColoredBackground.gameObject.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Sets the slider's starting value, which UpdateGuidedMissionState later compares against: the
	/// completion rate while incomplete (3 of 4 tasks gives 0.75), and gold progress once complete.
	/// </summary>
	private void InitPage()
	{
		LeftLockedText.gameObject.SetActive(false);
		GoldTitleMedal.color = ColorManager.White;
		LeftMenuHeader.color = ColorManager.White;
		LeftMenuDescription.color = ColorManager.White;
		ProgressSliderFiller.color = ColorManager.Green;
		InitialTimeEstimate();
		if (Mission.CompletionRate < 1f)
		{
			ProgressSlider.SetValue(Mission.CompletionRate, false);
		}
		else
		{
			ProgressSlider.SetValue(GetGoldProgress(), false);
		}
	}

	/// <summary>
	/// Populate runs first so that taskList matches Mission.Tasks before any code indexes into it.
	/// </summary>
	private void UpdateUI()
	{
		Populate(Mission.Tasks);
		if (!menuHasBeenInitialized)
		{
			InitPage();
		}
		if (Mission.IsLocked)
		{
			ShowLockedUI();
		}
		else
		{
			UpdatePageComponents();
		}
		ColoredBackground.UpdateColor(GetBackgroundColor(), true);
	}

	/// <summary>
	/// The play button is hidden and locked, then fades in over 0.6 s and becomes clickable only
	/// when the fade completes. On guitar, the first finish shows a completion popup, or a level
	/// popup for the last mission of a level, which calls ShowMissionEndUI when closed.
	/// </summary>
	private void UpdatePageComponents()
	{
		TogglePlayButtonInteractable(false);
		PlayButtonCanvasGroup.alpha = 0f;
		TaskButtonsCanvasGroup.interactable = true;
		UpdateGuidedMissionState();
		PlayVoiceovers();
		switch (menuState)
		{
		case MenuState.Normal:
			ShowUnlockedUI();
			break;
		case MenuState.FinishMission:
			if (profileManager.CurrentInstrument == Instrument.Guitar && !missionCompleted)
			{
				missionCompleted = true;
				if (Mission.IsLastMissionOnLevel)
				{
					LevelCompletedPopup.ShowInstructorNote(profileManager.CurrentInstrument, ShowMissionEndUI);
				}
				else
				{
					MissionCompletedPopup.Show(Instrument.Guitar, ShowMissionEndUI);
				}
			}
			else
			{
				ShowMissionEndUI();
			}
			break;
		case MenuState.PostFinishMenu:
			ShowPostFinishMissionUI();
			break;
		}
		// The snapshots are taken after the voiceover check, so the next refresh only reacts to
		// further progress.
		UpdateCurrentTaskIndicator();
		previousMissionCompletionRate = Mission.CompletionRate;
		previousGoldProgress = GetGoldProgress();
		PlayButtonCanvasGroup.DOFade(1f, 0.6f).OnComplete(delegate
		{
			TogglePlayButtonInteractable(true);
		});
	}

	/// <summary>
	/// Runs only while the page is active, because the coroutine needs an active object. A recently
	/// completed, unlocked task with direct launch enabled moves the highlight to the next task.
	/// Otherwise the last played task just pulses.
	/// </summary>
	private void UpdateCurrentTaskIndicator()
	{
		if (lastPlayedTask.HasValue && base.gameObject.activeInHierarchy)
		{
			int value = lastPlayedTask.Value;
			Task taskAtIndex = Mission.GetTaskAtIndex(value);
			if (taskAtIndex != null && !Mission.IsTaskLocked(taskAtIndex) && Mission.IsDirectLaunchEnabled && TaskRecentlyCompleted)
			{
				highlightNextTaskAnimation = HighlightAndMoveToNextTask(value);
				StartCoroutine(highlightNextTaskAnimation);
			}
			else if (value < taskList.Count)
			{
				TweenUtility.MakeGoToNextAnimation(taskList[value].transform, 1f);
				TweenUtility.ScaleOscillate(taskList[value].transform, 1f);
			}
		}
	}

	/// <summary>
	/// Needs a following task: with 5 views, id 3 animates and id 4 does nothing. The current task
	/// pulses for 0.7 s, then shrinks back to 1 while the next one grows to 1.2 over 1 s. After
	/// that the task following GameData.CurrentTask becomes current, the inputs are locked and its
	/// start is recorded.
	/// </summary>
	private IEnumerator HighlightAndMoveToNextTask(int id)
	{
		if (id <= taskList.Count - 2)
		{
			TweenUtility.MakeGoToNextAnimation(taskList[id].transform, 1.2f);
			TweenUtility.ScaleOscillate(taskList[id].transform, 1.2f);
			yield return new WaitForSeconds(0.7f);
			taskList[id].transform.DOScaleX(1f, 1f);
			taskList[id].transform.DOScaleY(1f, 1f);
			taskList[id + 1].transform.DOScaleX(1.2f, 1f);
			taskList[id + 1].transform.DOScaleY(1.2f, 1f);
			yield return new WaitForSeconds(1f);
			int currentTask = Mission.KeyIndex(GameData.CurrentTask) + 1;
			Task difficulty = Mission.GetTaskAtIndex(currentTask);
			TaskButtonsCanvasGroup.interactable = false;
			TogglePlayButtonInteractable(false);
			GameData.CurrentTask = difficulty;
			KoalaAnalyticsManager.RecordTaskStart(GameData.CurrentTask, PlayDataProvider.GetCurrentPlayData(), null);
		}
	}

	/// <summary>
	/// A voiceover plays only when completion rose since the last snapshot: the finish line when
	/// the rate is exactly 1, otherwise the continue line, unless direct launch is on.
	/// </summary>
	private void PlayVoiceovers()
	{
		float goldProgress = GetGoldProgress();
		Action action = null;
		if (previousMissionCompletionRate < Mission.CompletionRate)
		{
			if (Mission.CompletionRate == 1f)
			{
				action = sounds.FinishMissionVO;
			}
			else if (!Mission.IsDirectLaunchEnabled)
			{
				action = sounds.ContinueMissionVO;
			}
		}
		if (action != null)
		{
			// Started on the CoroutineRunner singleton because this page may still be inactive,
			// and Unity cannot start a coroutine on an inactive object; DoWhenActivated waits for
			// it.
			SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(DoWhenActivated(action));
		}
	}

	private IEnumerator DoWhenActivated(Action action)
	{
		while (!base.gameObject.activeInHierarchy)
		{
			yield return null;
		}
		action();
	}

	/// <summary>
	/// UpdatePlayButtonInfo, called below, overwrites the description set here with the current
	/// task's text when that text is not empty.
	/// </summary>
	private void ShowUnlockedUI()
	{
		LeftLockedText.gameObject.SetActive(false);
		GoldTitleMedal.color = ColorManager.White;
		LeftMenuHeader.color = ColorManager.White;
		LeftMenuDescription.color = ColorManager.White;
		ProgressSliderFiller.color = ColorManager.Green;
		LeftMenuDescription.text = Mission.Description;
		LeftMenuHeader.text = Mission.Title.ToUpper();
		if (Mission.CompletionRate >= 1f)
		{
			PlayButton.SetActive(false);
		}
		else
		{
			PlayButton.SetActive(true);
		}
		UpdatePlayButtonInfo();
		CalculateTimeEstimate();
		UpdateProgress();
	}

	private void ShowLockedUI()
	{
		GuidedMissionHint.gameObject.SetActive(false);
		TimeEstimate.gameObject.SetActive(false);
		LearningsContainer.gameObject.SetActive(false);
		GoldTitleMedal.gameObject.SetActive(true);
		PlayButton.gameObject.SetActive(true);
		LeftLockedText.gameObject.SetActive(true);
		LeftMenuHeader.text = Mission.Title.ToUpper();
		LeftMenuDescription.text = Mission.Description;
		GoldTitleMedal.sprite = Lock;
		GoldTitleMedal.color = ColorManager.Status.Locked;
		LeftMenuHeader.color = ColorManager.Status.Locked;
		LeftMenuDescription.color = ColorManager.Status.Locked;
		// The unlock target is the previous mission, or the parent mission when there is none;
		// PlayMission uses the same target.
		Mission mission = Mission.GetPreviousMission() ?? Mission.ParentMission;
		if (mission.MissionType == MissionType.Normal)
		{
			PlayButtonText.text = "Play previous mission";
			LeftLockedText.text = "Mission is locked. You can unlock it by completing a previous mission";
		}
		else
		{
			PlayButtonText.text = "Take a skill test";
			LeftLockedText.text = "Mission is locked. You can unlock it by completing a skill test";
		}
		ProgressSlider.SetValue(0f, false);
	}

	/// <summary>
	/// Sets FinishMission explicitly because it is also called from the popups' close callbacks.
	/// The "Finish Mission" button then sends PlayMission to the rating page.
	/// </summary>
	private void ShowMissionEndUI()
	{
		CompleteMissionEmitter.gameObject.SetActive(false);
		FinishMissionEmitter.gameObject.SetActive(true);
		menuState = MenuState.FinishMission;
		LeftLockedText.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(false);
		TimeEstimate.gameObject.SetActive(false);
		LearningsContainer.gameObject.SetActive(true);
		GoldTitleMedal.gameObject.SetActive(false);
		ProgressSlider.SetValue(1f, false);
		TimeEstimateDisplay.SetValue(0, false);
		PlayButton.SetActive(true);
		PlayButtonText.text = "Finish Mission";
		if (Mission.Learnings.Count > 0)
		{
			LeftMenuDescription.text = "Congratulations!\nIn this mission you have learned:";
			ShowLearnings();
		}
		else if (Mission.IsSkillTest)
		{
			LeftMenuDescription.text = "Congratulations!\nYou have completed this skill test.";
		}
		else
		{
			LeftMenuDescription.text = "Congratulations!\nYou have completed this mission.";
		}
	}

	/// <summary>
	/// Below full gold progress the page asks for the missing stars. At full gold it shows the
	/// medal and the completion emitter and lets any task be replayed.
	/// </summary>
	private void ShowPostFinishMissionUI()
	{
		LeftLockedText.gameObject.SetActive(false);
		TimeEstimate.gameObject.SetActive(false);
		LearningsContainer.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(true);
		PlayButton.gameObject.SetActive(false);
		LeftMenuHeader.text = Mission.Title.ToUpper();
		ProgressSliderFiller.color = ColorManager.Status.Gold;
		if (GetGoldProgress() < 1f)
		{
			GoldTitleMedal.gameObject.SetActive(false);
			LeftMenuDescription.color = ColorManager.White;
			LeftMenuHeader.color = ColorManager.White;
			HintText.text = "Collect missing stars";
			if (profileManager.CurrentInstrument == Instrument.Guitar)
			{
				LeftMenuDescription.text = "Good job!\n\nYou have completed this lesson. It’s time to improve your scores. Can you get all the gold stars?";
				ShowLearnings(true);
			}
			else
			{
				LeftMenuDescription.text = "Good job!\n\nYou have completed this mission. It’s time to improve your scores. Can you get all the gold stars?";
			}
		}
		else
		{
			GoldTitleMedal.sprite = GoldMedal;
			GoldTitleMedal.gameObject.SetActive(true);
			LeftMenuDescription.color = ColorManager.Status.Gold;
			LeftMenuHeader.color = ColorManager.Status.Gold;
			HintText.text = "Select a task to play";
			CompleteMissionEmitter.gameObject.SetActive(true);
			FinishMissionEmitter.gameObject.SetActive(false);
			if (Mission.Learnings.Count > 0)
			{
				LeftMenuDescription.text = "Congratulations!\n\nYou have earned all the gold stars in this mission and mastered the following skills:";
				ShowLearnings(true);
			}
			else
			{
				LeftMenuDescription.text = "Congratulations!\n\nYou have mastered this mission by getting all the gold stars.\n\nYou can rehearse any of the tasks in this mission.";
			}
		}
		CalculateTimeEstimate();
		UpdateProgress();
	}

	/// <summary>
	/// Items from earlier calls are destroyed first, so each call leaves exactly one item per
	/// learning; goldLearnings switches both colours to gold.
	/// </summary>
	private void ShowLearnings(bool goldLearnings = false)
	{
		LearningsContainer.gameObject.SetActive(true);
		foreach (MissionEndMenuPageItem learnings in learningsList)
		{
			UnityEngine.Object.Destroy(learnings.gameObject);
		}
		learningsList.Clear();
		for (int i = 0; i < Mission.Learnings.Count; i++)
		{
			MissionEndMenuPageItem missionEndMenuPageItem = InstantiateExtensions.InstantiateAndPrepare(LearningsContainer, LearningPrefab, false, null);
			missionEndMenuPageItem.ImageBackground.color = ((!goldLearnings) ? ColorManager.Green : ColorManager.Status.Gold);
			missionEndMenuPageItem.TextLabel.color = ((!goldLearnings) ? ColorManager.White : ColorManager.Status.Gold);
			missionEndMenuPageItem.TextLabel.text = Mission.Learnings[i];
			learningsList.Add(missionEndMenuPageItem);
		}
	}

	/// <summary>
	/// Animated update; FinishMission is absent because ShowMissionEndUI sets the slider to 1
	/// itself.
	/// </summary>
	private void UpdateProgress()
	{
		switch (menuState)
		{
		case MenuState.PostFinishMenu:
			ProgressSlider.SetValue(GetGoldProgress(), true);
			break;
		case MenuState.Normal:
			ProgressSlider.SetValue(Mission.CompletionRate, true);
			break;
		}
	}

	/// <summary>
	/// Tasks with 4 stars divided by tasks with any stars, so unplayed tasks are ignored. Example:
	/// stars 4, 4, 2, 0, 0 give 2/3 ≈ 0.67; with no stars at all the result is 0.
	/// </summary>
	private float GetGoldProgress()
	{
		int num = 0;
		int num2 = 0;
		foreach (Task task in Mission.Tasks)
		{
			if (task.Stars == 4)
			{
				num++;
			}
			if (task.Stars > 0)
			{
				num2++;
			}
		}
		return (num2 == 0) ? 0f : ((float)num / (float)num2);
	}

	/// <summary>
	/// Moves from black toward the state's colour with t = 0.4 + 0.6 × progress: 0 gives 40 %, 0.5
	/// gives 70 %, 1 gives the full colour. Locked missions are grey.
	/// </summary>
	private Color GetBackgroundColor()
	{
		if (Mission.IsLocked)
		{
			return ColorManager.Grey4;
		}
		Color color;
		float num;
		if (menuState == MenuState.PostFinishMenu)
		{
			color = ColorManager.Status.Gold;
			num = GetGoldProgress();
		}
		else
		{
			color = ColorManager.Green;
			num = Mission.CompletionRate;
		}
		return Color.Lerp(Color.black, color, 0.4f + num * 0.6f);
	}

	/// <summary>
	/// The format string is fixed here once: "to complete" while incomplete and "to master" after,
	/// with the unit pluralized by the estimate. A zero estimate hides the line.
	/// </summary>
	private void InitialTimeEstimate()
	{
		LearningsContainer.gameObject.SetActive(false);
		GoldTitleMedal.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(false);
		int completionEstimateInMin = GetCompletionEstimateInMin();
		TimeEstimate.gameObject.SetActive(completionEstimateInMin > 0);
		TimeEstimateDisplay.FormatString = ((Mission.CompletionRate < 1f) ? ("About {0} " + "minute".Pluralize(completionEstimateInMin) + " to complete.") : ("About {0} " + "minute".Pluralize(completionEstimateInMin) + " to master."));
		TimeEstimateDisplay.SetValue(completionEstimateInMin, false);
	}

	/// <summary>
	/// Skipped at full gold progress. Otherwise the estimate is animated to its new value, and the
	/// learnings stay visible only for a completed guitar mission.
	/// </summary>
	private void CalculateTimeEstimate()
	{
		if (GetGoldProgress() >= 1f)
		{
			return;
		}
		bool active = InstrumentSelection.LegacyCurrentInstrument == Instrument.Guitar && Mission.CompletionRate == 1f;
		LearningsContainer.gameObject.SetActive(active);
		GoldTitleMedal.gameObject.SetActive(false);
		int completionEstimateInMin = GetCompletionEstimateInMin();
		TimeEstimate.gameObject.SetActive(completionEstimateInMin > 0);
		if (completionEstimateInMin > 0)
		{
			TimeEstimateDisplay.SetValue(completionEstimateInMin, true);
		}
	}

	/// <summary>
	/// Incomplete missions add up Estimate over unfinished tasks. Complete missions add up
	/// GoldEstimate over completed tasks without gold stars; e.g. two such tasks at 3 and 4 give 7
	/// minutes.
	/// </summary>
	private int GetCompletionEstimateInMin()
	{
		if (Mission.CompletionRate < 1f)
		{
			return Mission.Tasks.Where((Task task) => !task.IsCompleted).Sum((Task task) => task.Estimate);
		}
		return Mission.Tasks.Where((Task task) => task.IsCompleted && !task.HasGoldStars).Sum((Task task) => task.GoldEstimate);
	}

	public void TogglePlayButtonInteractable(bool state)
	{
		PlayButtonCanvasGroup.interactable = state;
	}

	/// <summary>
	/// Stops the coroutine but keeps the handle, so OnDisable can still stop it safely.
	/// </summary>
	public void StopGoToNextAnimation()
	{
		if (highlightNextTaskAnimation != null)
		{
			StopCoroutine(highlightNextTaskAnimation);
		}
	}

	/// <summary>
	/// A negative index means there is no current task, so the mission description is used. Index 0
	/// or below shows "Start" and anything higher shows "Continue".
	/// </summary>
	private void UpdatePlayButtonInfo()
	{
		int num = Mission.GetCurrentTaskIndex();
		string text = ((num >= 0) ? Mission.GetTaskAtIndex(num).Description : null);
		LeftMenuDescription.text = ((!string.IsNullOrEmpty(text)) ? text : Mission.Description);
		PlayButtonText.text = ((num <= 0) ? "Start" : "Continue");
	}

	/// <summary>
	/// Handles the play button in three cases: on the finish screen it opens the rating page, on a
	/// locked mission it opens the unlock target, and otherwise it plays the current task.
	/// </summary>
	public void PlayMission()
	{
		TaskButtonsCanvasGroup.interactable = false;
		StopAllCoroutines();
		if (menuState == MenuState.FinishMission)
		{
			Action onHidden = delegate
			{
				Mission nextMissionToPlay = Mission.NextMissionToPlay;
				if (nextMissionToPlay != null)
				{
					nextMissionToPlay.Play(false, true, null);
				}
				// The next mission is started here, so Close must not start it a second time.
				menuState = MenuState.PostFinishMenu;
				firstTimeFinish = false;
				Close();
			};
			RatingMenuPage.Show(Mission, null, onHidden);
			return;
		}
		if (Mission.IsLocked)
		{
			Mission mission = Mission.GetPreviousMission() ?? Mission.ParentMission;
			// Reset so that InitPage runs again on this instance's next UpdateUI if the page is
			// reused for the target mission.
			menuHasBeenInitialized = false;
			if (ClickableMissionViewBase.ShouldUseGuidedView(mission))
			{
				Show(mission);
			}
			else
			{
				MissionMenuPage.Show(mission);
			}
			return;
		}
		int num = Mission.GetCurrentTaskIndex();
		if (num >= 0)
		{
			// Recorded so AutoPlayOrUpdate and the task highlight know which task came back.
			lastPlayedTask = num;
			TogglePlayButtonInteractable(false);
			taskList[num].Play(VocabularyType.MainGameplay);
		}
	}

	/// <summary>
	/// Rebuilds the views whenever the count, the first task or the genre changes. Song tasks with
	/// licensed content get the licensed view, and every song task gets its genre images applied
	/// before its view is initialized.
	/// </summary>
	private void Populate(List<Task> taskDatas)
	{
		// Views are kept, and Initialize is not called again, when the task count, the mission (its
		// first task) and the genre are unchanged.
		if (taskList.Count == taskDatas.Count && (taskDatas.Count == 0 || taskList[0].Task == taskDatas[0]) && activeGenre == GameManager.Genre)
		{
			return;
		}
		scrollingDisposables.Clear();
		foreach (GuidedMissionTaskView task in taskList)
		{
			UnityEngine.Object.Destroy(task.gameObject);
		}
		taskList.Clear();
		for (int i = 0; i < taskDatas.Count; i++)
		{
			GuidedMissionTaskView prefab = null;
			bool flag = false;
			if (taskDatas[i] is SongTask)
			{
				SongTask songTask = taskDatas[i] as SongTask;
				flag = songTask.IsLicensedContentIncluded;
				songTask.ApplyGenreImages(GameManager.Genre);
			}
			prefab = ((!flag) ? InstantiateExtensions.InstantiateAndPrepare(RightContentContainer, GuidedMissionTaskViewPrefab, false, null) : InstantiateExtensions.InstantiateAndPrepare(RightContentContainer, LicensedSongTaskViewPrefab, false, null));
			taskList.Add(prefab);
			taskList[i].Initialize(taskDatas[i]);
		}
		// Deferred to the end of the frame, after layout, because only then does the scrollbar's
		// active state show whether the list overflows.
		scrollingDisposables.Add(Observable.TimerFrame(0L, FrameCountType.EndOfFrame).Subscribe(delegate
		{
			bool flag2 = (softMask.enabled = taskListScrollbar.isActiveAndEnabled);
			taskListScrollRect.vertical = flag2;
			if (taskListScrollRect.vertical)
			{
				int currentTask = Mission.GetCurrentTaskIndex();
				if (currentTask >= 0)
				{
					// Scrolls so the current task sits near the top: index 2 of 8 tasks gives 1 −
					// 2/8 = 0.75.
					taskListScrollRect.verticalNormalizedPosition = 1f - (float)currentTask / (float)taskList.Count;
				}
			}
			// Picks one of three mask channel weight sets, depending on whether the list is at the
			// top (y ≥ 1), at the bottom (y ≤ 0) or in between. The subscription joins
			// scrollingDisposables, so the next rebuild removes it.
			scrollingDisposables.Add(taskListScrollRect.OnValueChangedAsObservable().Subscribe(delegate(Vector2 vector2)
			{
				if (vector2.y >= 1f)
				{
					softMask.channelWeights = new Color(1f, 0f, 1f, 0f);
				}
				else if (vector2.y <= 0f)
				{
					softMask.channelWeights = new Color(0f, 1f, 1f, 0f);
				}
				else
				{
					softMask.channelWeights = new Color(0f, 0f, 1f, 0f);
				}
			}));
		}));
	}

	/// <summary>
	/// Used by auto-play; nothing happens on the finish screen, on a locked mission, or when there
	/// is no current task.
	/// </summary>
	private void PlayNextTask(VocabularyType type = VocabularyType.Normal)
	{
		if (menuState != MenuState.FinishMission && !Mission.IsLocked)
		{
			int num = Mission.GetCurrentTaskIndex();
			if (num >= 0)
			{
				lastPlayedTask = num;
				TogglePlayButtonInteractable(false);
				taskList[num].Play(type);
			}
		}
	}
}
