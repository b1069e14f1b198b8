/*
 * Runs the menu page for one guided mission: task views in a column on the right, and a left panel
 * with the title, description, progress slider, time estimate, learnings or lock message. Show
 * creates the page if needed and records the mission with its starting completion and gold
 * progress. It then starts the cover image load, and UpdateUI rebuilds the task views and chooses
 * between the locked view and UpdatePageComponents. UpdatePageComponents picks the page state
 * (Normal, FinishMission or PostFinishMenu), queues a voiceover for any new progress, fills the
 * left panel for that state and animates the current task. OnEnable repeats this when the page
 * becomes active again, or launches the next task during auto-play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class GuidedMissionMenuPage : AnimatedMenuPage<GuidedMissionMenuPage>
{
	[Header("Sprites")]
	public Sprite Lock;
	public Sprite GoldMedal;

	[Header("Base")]
	public Fader Layout;
	public Fader LoadingIndicator;
	public GameObject BottomButtons;
	public Text PlayButtonText;
	public GameObject PlayButton;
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


	/// <summary>
	/// Static, so it is shared by every instance. It holds the URL of the last cover texture
	/// loaded, so that texture can be evicted from ProfileImageLoader's cache once a different
	/// cover arrives.
	/// </summary>
	private static string cachedImageUrl;

	/// <summary>
	/// Normal shows the next task and completion progress. FinishMission is the congratulation view
	/// entered when completion reaches 1 while the page is already initialized. PostFinishMenu is
	/// for completed missions and tracks gold progress.
	/// </summary>
	private enum GuidedMissionMenuState
	{
		Normal,
		FinishMission,
		PostFinishMenu
	}
	/// <summary>
	/// Holds one view per task, in the mission's task order, so an index from
	/// Mission.GetNextTaskIndex or Mission.IndexOfTask selects the matching view here.
	/// </summary>
	private List<GuidedMissionTaskView> taskList = new List<GuidedMissionTaskView>();
	/// <summary>
	/// Holds the items made by ShowLearnings; each call destroys them and builds them again.
	/// </summary>
	private List<MissionEndMenuPageItem> learningsList = new List<MissionEndMenuPageItem>();
	private enum BackgroundType
	{
		Normal,
		DynamicImages
	}
	private GuidedMissionMenuState menuState;

	private Genre activeGenre;
	private bool menuHasBeenInitialized;

	/// <summary>
	/// Needs both the request passed to Show and a mission that allows auto-play.
	/// </summary>
	private bool IsInAutoPlayMission {
		get { return Mission != null && Mission.IsAutoPlayable && isAutoPlayMissionRequested; }
	}
	private GuidedMissionSounds sounds = new GuidedMissionSounds();

	/// <summary>
	/// Set from Show's autoPlay argument. OnEnable clears it when the next task has not moved past
	/// the one last launched.
	/// </summary>
	bool isAutoPlayMissionRequested;
	/// <summary>
	/// Holds the index of the task last launched by PlayNextTask. OnEnable compares it with the
	/// next task index to see whether the mission moved on.
	/// </summary>
	int? lastPlayedTask;
	/// <summary>
	/// Keeps the page in FinishMission across updates until OnDisable clears it.
	/// </summary>
	bool isShowingFinishMissionUI;

	/// <summary>
	/// The completion rate and gold progress from the previous update. PlayVoiceovers compares them
	/// with the current values, so they are refreshed at the end of every UpdatePageComponents.
	/// </summary>
	private float previousMissionCompletionRate;
	private float previousGoldProgress;
	/// <summary>
	/// Holds the running highlight coroutine so OnDisable can stop it before it launches a task.
	/// </summary>
	private IEnumerator highlightNextTaskAnimation;

	/// <summary>
	/// Scale of the highlighted task view, used by HighlightAndMoveToNextTask.
	/// </summary>
	private const float HighlightTaskSize = 1.4f;
	private const float HighlightTaskDuration = 1f;

	ObservableReference<Mission> missionProperty;

	public Mission Mission 
	{ 
		get { return missionProperty.Value; } 
	}

	public bool TaskRecentlyCompleted { get; set; }

	protected override void Awake() {
		base.Awake();

		// Created here, before any Show can assign a mission, with UpdateUI passed as its
		// callback.
		missionProperty = new ObservableReference<Mission>(UpdateUI);
	}

	protected override void Close() {
		base.Close();

		// Closing from the congratulation view opens the rating page for the mission just
		// finished.
		if (menuState == GuidedMissionMenuState.FinishMission)
		{
			RatingMenuPage.Show(Mission);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		missionProperty.Value = null;
		MissionManager.Clear();
	}

	void OnEnable() {
		// During auto-play, a next task index equal to the last one launched means the mission did
		// not advance, so auto-play stops and the page refreshes. Otherwise the next task launches
		// and no refresh happens. Example: lastPlayedTask 2 with next index 3 plays task 3; with
		// next index still 2, auto-play ends.
		if (IsInAutoPlayMission) {
			if (lastPlayedTask != null && (Mission.GetNextTaskIndex() == lastPlayedTask.Value)) {
				isAutoPlayMissionRequested = false;
			}
			else {
				PlayNextTask(PlayMode.SkipIntro);
				return;
			}
		}

		// Skipped until ShowInstance has run once. TaskRecentlyCompleted is cleared only after
		// UpdateCurrentTaskIndicator has read it.
		if (menuHasBeenInitialized) {
			UpdatePageComponents();
			TaskRecentlyCompleted = false;
		}
	}

	void OnDisable()
	{
		if (highlightNextTaskAnimation != null)
		{
			StopCoroutine(highlightNextTaskAnimation);
		}
		highlightNextTaskAnimation = null;

		// Leaving the finish view clears the flag and resets the slider to 0. On the next update
		// UpdateGuidedMissionState then moves to PostFinishMenu, because the state is no longer
		// Normal, and UpdateProgress animates the slider up from 0.
		if (menuState == GuidedMissionMenuState.FinishMission)
		{
			isShowingFinishMissionUI = false;
			ProgressSlider.SetValue(0f, false);
			CompleteMissionEmitter.gameObject.SetActive(false);
			FinishMissionEmitter.gameObject.SetActive(false);
		}

		sounds.Stop();
	}

	/// <summary>
	/// Calls CreateInstance before using Instance. autoPlay asks for the next task to be launched
	/// as soon as the background is shown.
	/// </summary>
	public static void Show(Mission mission, bool autoPlay = false) {
		CreateInstance();
		Instance.ShowInstance(mission, autoPlay);
	}

	/// <summary>
	/// Looks the mission up in the current syllabus. An unknown id logs a warning and nothing is
	/// shown.
	/// </summary>
	public static void Show(string missionId, bool autoPlay = false) {
		Mission mission = Syllabi.CurrentSyllabus.GetMission(missionId);

		if (mission == null) {
			Debug.LogWarningFormat("[GuidedMissionMenuPage] Couldn't get mission {0} from current Syllabus", missionId);
			return;
		}

		Show(mission, autoPlay);
	}

	/// <summary>
	/// Does nothing when no page instance exists.
	/// </summary>
	public static void Hide() {
		if (Instance == null) {
			return;
		}

		Instance.Close();
	}

	void UpdateGuidedMissionState() {
		// A rate below 1 returns the page to Normal, also when it is reused for another mission.
		if (Mission.CompletionRate < 1) {
			menuState = GuidedMissionMenuState.Normal;
		}
		else if (Mission.CompletionRate >= 1) {
			float sliderValue = ProgressSlider.value;

			// FinishMission needs four things: the mission is complete, the slider still sits
			// below the rate, the page was shown before and the state was Normal. Example: a
			// slider left at 0.8 from the last visit and a rate that is now 1 enters
			// FinishMission. A mission already complete when first opened goes to PostFinishMenu
			// instead.
			if (sliderValue < Mission.CompletionRate && Mission.CompletionRate >= 1 && menuHasBeenInitialized && menuState == GuidedMissionMenuState.Normal) {
				menuState = GuidedMissionMenuState.FinishMission;
				isShowingFinishMissionUI = true;
			}
			else if (!isShowingFinishMissionUI) {
				menuState = GuidedMissionMenuState.PostFinishMenu;
			}
		}
	}

	void ShowInstance(Mission mission, bool autoPlay = false) { 
		// A locked mission is neither made current nor stored as the last mission clicked.
		if (!mission.IsLocked)
		{
			MissionManager.CurrentMission = mission;

			if (mission.CompletionRate < 1)
			{
				AnalyticsHelper.UpdateMission(mission);
			}
			PrivarenSettings.LastMissionClicked = mission.Id;
		}
		// Assigned before the snapshots below because Mission reads missionProperty.
		missionProperty.Value = mission;

		// Taking the snapshots before the first UpdateUI makes PlayVoiceovers see no rise, so
		// opening the page plays no voiceover.
		previousMissionCompletionRate = Mission.CompletionRate;
		previousGoldProgress = GetGoldProgress();

		UpdateGuidedMissionState();

		isAutoPlayMissionRequested = autoPlay;
		// Populate compares this with UserData.Genre to decide whether to rebuild the task views.
		activeGenre = UserData.Genre;

		// With a cover image, the layout and bottom buttons stay hidden behind the loading
		// indicator until the load callback runs.
		if (mission.GetCoverImage(activeGenre) != null) {
			Layout.Hide();
			LoadingIndicator.Show();
			BottomButtons.SetActive(false);

			ProfileImageLoader.LoadProfileImage(mission.GetCoverImage(activeGenre).ImageUrl, delegate(Texture2D texture) {
				// The callback can arrive after the page was destroyed. Unity's overloaded ==
				// makes a destroyed object compare equal to null.
				if (this == null) {
					return;
				}

				Layout.Show();
				LoadingIndicator.Hide();
				BottomButtons.SetActive(true);

				// A failed load (null texture) falls back to the colored background.
				if (texture == null) {
					ShowBackground();
				}
				else { 
					// Only one cover URL is kept in the loader cache: the previous one is evicted
					// when a different cover loads.
					if (!string.IsNullOrEmpty(cachedImageUrl) && (mission.GetCoverImage(activeGenre).ImageUrl != cachedImageUrl)) {
						ProfileImageLoader.RemoveFromCache(cachedImageUrl);
					}

					cachedImageUrl = mission.GetCoverImage(activeGenre).ImageUrl;
					ShowBackground(texture);
				}
			} );
		}
		else {
			Layout.Show();
			ShowBackground();
		}

		// UpdateUI runs while menuHasBeenInitialized is still false, so InitPage sets the baseline
		// on the first show. The flag is set afterwards so that later OnEnable calls refresh the
		// page.
		UpdateUI();
		Open();
		menuHasBeenInitialized = true;
	}

	void ShowBackground(Texture2D texture = null) {
		BackgroundType backgroundType = ((!(texture != null)) ? BackgroundType.Normal : BackgroundType.DynamicImages);
		DynamicMissionBackground.SetTexture(texture);

		switch (backgroundType)
		{
			case BackgroundType.DynamicImages:
				DynamicMissionBackground.gameObject.SetActive(true);
				ColoredBackground.gameObject.SetActive(false);

				// In Normal on an unlocked mission, the left panel fades to alpha 0.35 over 1
				// second after a 0.2 second delay. Other states set alpha 0.75 at once.
				if (menuState == GuidedMissionMenuState.Normal && !Mission.IsLocked) {
					LeftBackgroundFader.DOFade(0.35f, 1).SetEase(Ease.OutSine).SetDelay(0.2f);
				}
				else {
					LeftBackgroundFader.alpha = 0.75f;
				}
				break;
			
			case BackgroundType.Normal:
				DynamicMissionBackground.gameObject.SetActive(false);
				ColoredBackground.gameObject.SetActive(true);
				break;
		}

		// Auto-play starts here, after the background, so with a cover image the task launches
		// only once the load callback has run.
		if (isAutoPlayMissionRequested && Mission.IsAutoPlayable)
		{
			PlayNextTask(PlayMode.SkipIntro);
		}
	}

	/// <summary>
	/// Sets the first-show baseline. The slider is placed without animation at the completion rate,
	/// or at gold progress for a completed mission, so the later UpdateProgress animates from
	/// there.
	/// </summary>
	private void InitPage()
	{
		LeftLockedText.gameObject.SetActive(false);

		GoldTitleMedal.color = Colors.White;
		LeftMenuHeader.color = Colors.White;
		LeftMenuDescription.color = Colors.White;
		ProgressSliderFiller.color = Colors.Green;

		InitialTimeEstimate();

		if (Mission.CompletionRate < 1) {
			ProgressSlider.SetValue(Mission.CompletionRate, false);
		}
		else {
			ProgressSlider.SetValue(GetGoldProgress(), false);
		}
	}

	private void UpdateUI() {
		Populate(Mission.Tasks);

		if (!menuHasBeenInitialized) {
			InitPage();
		}

		if (Mission.IsLocked) {
			ShowLockedUI();
		}
		else {
			UpdatePageComponents();
		}

		// Tinted last because GetBackgroundColor depends on the menuState chosen above.
		ColoredBackground.UpdateColor(GetBackgroundColor(), true);
	}

	private void UpdatePageComponents() {
		// The state must be chosen first because the panel method picked below depends on it. The
		// snapshots are taken last so PlayVoiceovers compares against the previous update.
		UpdateGuidedMissionState();

		PlayVoiceovers();

		switch (menuState)
		{
			case GuidedMissionMenuState.Normal:
				ShowUnlockedUI();
				break;

			case GuidedMissionMenuState.FinishMission:
				ShowMissionEndUI();
				break;

			case GuidedMissionMenuState.PostFinishMenu:
				ShowPostFinishMissionUI();
				break;
		}

		UpdateCurrentTaskIndicator();
		previousMissionCompletionRate = Mission.CompletionRate;
		previousGoldProgress = GetGoldProgress();
	}

	/// <summary>
	/// Acts only when MissionManager has a current task. After a completed task, with direct launch
	/// enabled and more tasks left, it animates to the next task and plays it. Otherwise it pulses
	/// the current task view at scale 1.
	/// </summary>
	private void UpdateCurrentTaskIndicator() {
		if (MissionManager.CurrentTask != null) {
			Task task = MissionManager.CurrentTask;
			int taskIndex = Mission.IndexOfTask(task);
			if (!Mission.IsLastTask(task) && Mission.IsDirectLaunchEnabled && TaskRecentlyCompleted) {
				highlightNextTaskAnimation = HighlightAndMoveToNextTask(taskIndex);
				StartCoroutine(highlightNextTaskAnimation);
			}
			else {
				TweenUtility.MakeGoToNextAnimation(taskList[taskIndex].transform, 1f);
				TweenUtility.ScaleOscillate(taskList[taskIndex].transform, 1f);
			}
		}
	}

	private IEnumerator HighlightAndMoveToNextTask(int taskIndex)
    {
		// Needs a view after taskIndex. Example: with 5 views, index 3 proceeds and index 4 does
		// nothing.
		if (taskIndex <= taskList.Count - 2)
		{
			TweenUtility.MakeGoToNextAnimation(taskList[taskIndex].transform, HighlightTaskSize);
			TweenUtility.ScaleOscillate(taskList[taskIndex].transform, HighlightTaskSize);
			// The current view pulses for 0.7 seconds. Then over 1 second it shrinks back to 1
			// while the next view grows to the highlight size, before that task is played.
			yield return new WaitForSeconds(0.7f);

			taskList[taskIndex].transform.DOScaleX(1f, 1f);
			taskList[taskIndex].transform.DOScaleY(1f, 1f);
			taskList[taskIndex + 1].transform.DOScaleX(HighlightTaskSize, 1f);
			taskList[taskIndex + 1].transform.DOScaleY(HighlightTaskSize, 1f);
			yield return new WaitForSeconds(1f);

			// The next index is read again from MissionManager.CurrentTask; that task becomes
			// current and is played.
			int nextTaskIndex = Mission.IndexOfTask(MissionManager.CurrentTask) + 1;
			Task task = Mission.GetTask(nextTaskIndex);
			MissionManager.CurrentTask = task;
			MissionManager.CurrentTask.Play();
			
		}
	}

	private void PlayVoiceovers()
	{
		float goldProgress = GetGoldProgress();
		Action action = null;

		if (previousMissionCompletionRate < Mission.CompletionRate)
		{
			if (Mission.CompletionRate == 1)
			{
				action = sounds.FinishMissionVO;
			}
			else if (!Mission.IsDirectLaunchEnabled)
			{
				action = sounds.ContinueMissionVO;
			}
		}
		else if (goldProgress == 1f && previousGoldProgress < goldProgress)
		{
			action = sounds.GoldMissionVO;
		}

		if (action == null) {
			return;
		}

		// Started on CoroutineRunner rather than on this page, so the wait can run while the
		// page's own GameObject is inactive.
		CoroutineRunner.Instance.StartCoroutine(DoWhenActivated(action));
	}

	private IEnumerator DoWhenActivated(Action action)
	{
		// Checks once per frame until the page is active in the hierarchy.
		while (this == null || !gameObject.activeInHierarchy)
		{
			yield return null;
		}
		action();
	}

	private void ShowUnlockedUI() {
		LeftLockedText.gameObject.SetActive(false);

		GoldTitleMedal.color = Colors.White;
		LeftMenuHeader.color = Colors.White;
		LeftMenuDescription.color = Colors.White;
		ProgressSliderFiller.color = Colors.Green;

		// UpdatePlayButtonInfo then replaces this text with the next task's description.
		LeftMenuDescription.text = Mission.Description;
		LeftMenuHeader.text = Mission.Title.ToUpper();
		// Once complete, the play button is hidden.
		PlayButton.SetActive(Mission.CompletionRate < 1);
		UpdatePlayButtonInfo();

		CalculateTimeEstimate();

		UpdateProgress();
	}

	/// <summary>
	/// The play button leads to the prerequisite, which is the related skill test or the parent
	/// mission. Its label and the lock message depend on that mission's type.
	/// </summary>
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
		GoldTitleMedal.color = Colors.Badges.Locked;
		LeftMenuHeader.color = Colors.Badges.Locked;
		LeftMenuDescription.color = Colors.Badges.Locked;

		// Use the result of GetRelatedSkillTest, or the parent mission when that result is null.
		Mission previousMission = Mission.GetRelatedSkillTest() ?? Mission.ParentMission;

		if (previousMission.MissionType == MissionType.Regular)
		{
			PlayButtonText.text = "Play previous mission";
			LeftLockedText.text = "Mission is locked. You can unlock it by completing a previous mission";
		}
		else
		{
			PlayButtonText.text = "Take a skill test";
			LeftLockedText.text = "Mission is locked. You can unlock it by completing a skill test";
		}

		// Reset to 0 without animation so the locked view shows no progress.
		ProgressSlider.SetValue(0f, false);
	}

	/// <summary>
	/// Forces the slider full and the time estimate to 0. The play button reads "Finish Mission",
	/// which PlayMission handles by closing the page and focusing the next mission.
	/// </summary>
	private void ShowMissionEndUI() {
		CompleteMissionEmitter.gameObject.SetActive(false);
		FinishMissionEmitter.gameObject.SetActive(true);

		menuState = GuidedMissionMenuState.FinishMission;

		LeftLockedText.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(false);
		TimeEstimate.gameObject.SetActive(false);
		LearningsContainer.gameObject.SetActive(true);
		GoldTitleMedal.gameObject.SetActive(false);
		ProgressSlider.SetValue(1f, false);
		TimeEstimateDisplay.SetValue(0, false);
		PlayButton.SetActive(true);
		PlayButtonText.text = "Finish Mission";

		// Missions with learnings list them. Otherwise the text differs for skill tests and other
		// missions.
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
	/// Switches the slider filler to gold. Below full gold it shows an encouragement text. At full
	/// gold it shows the gold medal, the completion emitter and, where present, the learnings in
	/// gold.
	/// </summary>
	private void ShowPostFinishMissionUI()
	{
		LeftLockedText.gameObject.SetActive(false);
		TimeEstimate.gameObject.SetActive(false);
		LearningsContainer.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(true);

		PlayButton.gameObject.SetActive(false);
		LeftMenuHeader.text = Mission.Title.ToUpper();
		ProgressSliderFiller.color = Colors.Badges.Gold;

		float goldProgress = GetGoldProgress();
		if (goldProgress < 1f)
		{
			GoldTitleMedal.gameObject.SetActive(false);

			LeftMenuDescription.color = Colors.White;
			LeftMenuHeader.color = Colors.White;
			LeftMenuDescription.text = "Good job!\n\nYou have completed this mission. It’s time to improve your scores. Can you get all the gold stars?";

			HintText.text = "Collect missing stars";
		}
		else 
		{
			GoldTitleMedal.sprite = GoldMedal;
			GoldTitleMedal.gameObject.SetActive(true);
			LeftMenuDescription.color = Colors.Badges.Gold;
			LeftMenuHeader.color = Colors.Badges.Gold;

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

		// CalculateTimeEstimate returns early at full gold; otherwise it would hide the medal and
		// learnings shown above.
		CalculateTimeEstimate();

		UpdateProgress();
	}

	/// <summary>
	/// isGold colors each item gold instead of the default green and white.
	/// </summary>
	private void ShowLearnings(bool isGold = false)
	{
		LearningsContainer.gameObject.SetActive(true);

		foreach (MissionEndMenuPageItem item in learningsList)
		{
			Destroy(item.gameObject);
		}
		learningsList.Clear();

		for (int i = 0; i < Mission.Learnings.Count; i++)
		{
			MissionEndMenuPageItem missionEndMenuPageItem = InstantiateExtensions.InstantiateAndPrepare(LearningsContainer, LearningPrefab);
			missionEndMenuPageItem.ImageBackground.color = isGold ? Colors.Badges.Gold : Colors.Green;
			missionEndMenuPageItem.TextLabel.color = isGold ? Colors.Badges.Gold : Colors.White;
			missionEndMenuPageItem.TextLabel.text = Mission.Learnings[i];
			learningsList.Add(missionEndMenuPageItem);
		}
	}

	/// <summary>
	/// Animates the slider. FinishMission is left out, so the slider keeps the value
	/// ShowMissionEndUI set.
	/// </summary>
	private void UpdateProgress() {
		switch (menuState) {
			case GuidedMissionMenuState.PostFinishMenu:
				ProgressSlider.SetValue(GetGoldProgress(), true);
				break;
			case GuidedMissionMenuState.Normal:
				ProgressSlider.SetValue(Mission.CompletionRate, true);
				break;
		}
	}

	/// <summary>
	/// Ratio of song tasks with 4 stars to song tasks with any stars. Unstarred songs are ignored.
	/// For example, 3 four-star songs among 4 starred ones gives 0.75. With no starred song (a mission
	/// without song tasks) it is the mission's completion, as Mission's badge turns Gold for such a
	/// mission when it is complete.
	/// </summary>
	private float GetGoldProgress() {
		float goldSongCount = 0f;
		float starredSongCount = 0f;
		foreach (Task task in Mission.Tasks) {
			if (task.Type == "play_song") {
				if (task.Stars == 4) {
					goldSongCount += 1f;
				}
				if (task.Stars > 0) {
					starredSongCount += 1f;
				}
			}
		}

		return starredSongCount > 0f ? goldSongCount / starredSongCount : Mission.CompletionRate;
	}

	/// <summary>
	/// Locked missions are grey. Otherwise the color moves from black toward green, or gold in
	/// PostFinishMenu, with t = 0.4 + 0.6 × rate. Example: rate 0 gives t 0.4, rate 0.5 gives 0.7
	/// and rate 1 gives the full target color.
	/// </summary>
	private Color GetBackgroundColor() {
		if (Mission.IsLocked) {
			return Colors.Grey4;
		}

		Color target;
		float rate;
		if (menuState == GuidedMissionMenuState.PostFinishMenu) {
			target = Colors.Badges.Gold;
			rate = GetGoldProgress();
		}
		else {
			target = Colors.Green;
			rate = Mission.CompletionRate;
		}

		return Color.Lerp(Color.black, target, 0.4f + (rate * 0.6f));
	}

	/// <summary>
	/// Sets the wording by completion and places the value without animation for the first show.
	/// </summary>
	private void InitialTimeEstimate() {
		LearningsContainer.gameObject.SetActive(false);
		GoldTitleMedal.gameObject.SetActive(false);
		GuidedMissionHint.gameObject.SetActive(false);

		TimeEstimate.gameObject.SetActive(true);
		TimeEstimateDisplay.FormatString = (Mission.CompletionRate >= 1) ? "About {0} minutes to master" : "About {0} minutes to complete";
		TimeEstimateDisplay.SetValue(CalculateTotalTime(), false);
	}

	/// <summary>
	/// Skipped at full gold. Otherwise it hides the estimate entirely when no minutes remain and
	/// animates it when some do.
	/// </summary>
	private void CalculateTimeEstimate() {
		if (GetGoldProgress() >= 1f) {
			return;
		}
		LearningsContainer.gameObject.SetActive(false);
		GoldTitleMedal.gameObject.SetActive(false);

		int totalTime = CalculateTotalTime();
		TimeEstimate.gameObject.SetActive(totalTime > 0);
		if (totalTime > 0) {
			TimeEstimateDisplay.SetValue(totalTime, true);
		}
	}

	/// <summary>
	/// Before completion it sums Estimate over unfinished tasks. After completion it sums
	/// GoldEstimate over finished tasks that lack gold stars. Example: estimates 3, 4 and 5 with
	/// the first task done give 9.
	/// </summary>
	private int CalculateTotalTime() {
		if (Mission.CompletionRate < 1f) {
			return Mission.Tasks.Where(task => !task.IsCompleted).Sum(task => task.Estimate);
		}

		return Mission.Tasks.Where(task => (task.IsCompleted && !task.HasGoldStars)).Sum(task => task.GoldEstimate);
	}

	private void UpdatePlayButtonInfo() {
		int nextTaskIndex = Mission.GetNextTaskIndex();
		LeftMenuDescription.text = Mission.GetTask(Mission.GetNextTaskIndex()).Description;
		// Reads "Start" at task index 0 and "Continue" after that.
		PlayButtonText.text = (nextTaskIndex > 0) ? "Continue" : "Start";
	}

	/// <summary>
	/// Has three cases: the finish view closes the page and focuses the next mission, a locked
	/// mission opens its prerequisite, and otherwise the next task's view plays in main gameplay
	/// mode.
	/// </summary>
	public void PlayMission() {
		if (menuState == GuidedMissionMenuState.FinishMission)
		{
			Close();
			Mission nextMissionToPlay = Mission.NextMissionToPlay;
			if (nextMissionToPlay != null)
			{
				nextMissionToPlay.Focus(false, true, null);
			}
			return;
		}

		if (Mission.IsLocked) {
			Mission previousMission = Mission.GetRelatedSkillTest() ?? Mission.ParentMission;
			// Cleared so that InitPage runs again if this page is reused for the prerequisite.
			menuHasBeenInitialized = false;
			// A prerequisite that is not a skill test and is below the maximum guided level
			// reopens this page. Other prerequisites go to MissionMenuPage.
			if (previousMission.Level < MissionView.GetMaximumLevelForGuidedMissions() && !previousMission.IsSkillTest) {
				Show(previousMission);
			}
			else {
				MissionMenuPage.Show(previousMission);
			}
			return;
		}

		int nextTaskIndex = Mission.GetNextTaskIndex();
		// A negative index means there is no task to play.
		if (nextTaskIndex < 0) {
			return;
		}
		taskList[nextTaskIndex].Play(PlayMode.MainGameplay);
	}

	private void Populate(List<Task> tasks) {
		// Views are rebuilt only when the task count, the mission or the genre changes. Otherwise
		// the existing views are kept as they are.
		if (taskList.Count != tasks.Count || (tasks.Count > 0 && taskList[0].Task != tasks[0]) || activeGenre != UserData.Genre) {
			foreach (GuidedMissionTaskView item in taskList) {
				Destroy(item.gameObject);
			}
			taskList.Clear();

			for (int i = 0; i < tasks.Count; i++)
			{
				GuidedMissionTaskView guidedMissionTaskView = null;

				bool flag = false;
				if (tasks[i] is SongTask)
				{
					SongTask songObject = tasks[i] as SongTask;
					flag = songObject.IsLicensedContentIncluded;
					// A song task gets the current genre only when the views are rebuilt.
					songObject.SetGenre(UserData.Genre);
				}

				// Song tasks with licensed content use the licensed view prefab; all other tasks
				// use the standard one.
				guidedMissionTaskView = flag ? InstantiateExtensions.InstantiateAndPrepare(RightContentContainer, LicensedSongTaskViewPrefab) : InstantiateExtensions.InstantiateAndPrepare(RightContentContainer, GuidedMissionTaskViewPrefab);

				taskList.Add(guidedMissionTaskView);
				taskList[i].Initialize(tasks[i]);
			}
		}
	}

	/// <summary>
	/// Does nothing in the finish view or on a locked mission. It records the launched index for
	/// OnEnable's auto-play check.
	/// </summary>
	private void PlayNextTask(PlayMode playMode = PlayMode.Normal) {
		if (menuState == GuidedMissionMenuState.FinishMission || Mission.IsLocked) {
			return;
		}

		int nextTaskIndex = Mission.GetNextTaskIndex();
		if (nextTaskIndex < 0) {
			return;
		}
		lastPlayedTask = nextTaskIndex;

		taskList[nextTaskIndex].Play(playMode);
	}
}
