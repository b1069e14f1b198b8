/*
 * A row in a paged list of tasks. Initialize stores the EGKTaBB task, sets the row title and its
 * colour, then picks a panel prefab from the task's type string and initializes that TaskUI panel
 * inside Content. The panel is kept across Initialize calls and replaced only when the type maps
 * to a different panel class. The owning scroll view calls WentOutOfView when the row stops being
 * the current page, and the row passes that call on to its panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TaskItemView : PagedListRow<EGKTaBB> {

	public Text Title;
	public Transform Content;

	public SongOverview SongTaskPrefab;
	public VideoTaskUI VideoTaskPrefab;
	public MiniGameTaskUI MiniGameTaskPrefab;
	public SkillTestTaskUI SkillTestTaskPrefab;
	public OnboardingTaskUI OnboardingTaskPrefab;

	ObservableReference<EGKTaBB> taskProperty;

	public EGKTaBB Task { get { return taskProperty.Value; } }
	public TaskUI TaskUI { get; private set; }

	#region Unity hooks
	void Awake() {
		// The observable calls Populate back, which recolours the title from the task.
		taskProperty = new ObservableReference<EGKTaBB>(Populate);
	}

	void OnDestroy() {
		taskProperty.Value = null;
	}
	#endregion

	public override void Initialize(EGKTaBB task) {
		taskProperty.Value = task;
		// Skill tests get a composed title. For example, Level 2 with Category "Chords" gives
		// "Level 2 skill test on Chords".
		if(Task.Type == "skilltest"){
			SkilltestMissionTask skillT = Task as SkilltestMissionTask;
			Title.text = "Level " + skillT.Level +" skill test on "+ skillT.Category;
		}else{
			Title.text = Task.Title;
		}
		Populate();
		ShowTaskUI();
	}


	private void Populate() {
		// Locked wins over stars, so a locked task is grey even with 4 stars. Otherwise exactly 4
		// stars gives gold and any other count gives green.
		if(Task.IsLocked) {
			Title.color = Colors.Grey6;
		}else {
			Title.color = Task.Stars == 4 ? Colors.Badges.Gold : Colors.Green;
		}
	}

	private TaskUI GetPrefab(string type) {
		// Several types share a panel: "minigame", "action", "interactive_video" and
		// "teacher_selection" all use the minigame panel, and "practice_song" falls back to the
		// song panel with a warning.
		switch(type) {
		case "play_song": 			return SongTaskPrefab;
		case "practice_song": 		Debug.LogWarning("The \"practice_song\" task type is not implemented"); return SongTaskPrefab;
		case "tutorial_video": 		return VideoTaskPrefab;
		case "minigame": 
		case "action":
		case "interactive_video":
		case "teacher_selection": 	return MiniGameTaskPrefab;
		case "skilltest": 			return SkillTestTaskPrefab;
		case "onboarding": 			return OnboardingTaskPrefab;
		default: 					return null;
		}
	}

	private void ShowTaskUI() {
		var taskPrefab = GetPrefab(Task.Type);
		// With an unknown type, the row keeps any panel it had from an earlier task, and that
		// panel is not given the new task.
		if(taskPrefab == null) {
			Debug.LogError("Prefab not found for type " + Task.Type);
			return;
		}
		// The panel is instantiated for the first task and again when the panel type changes.
		// Later tasks with the same panel type reuse it.
		if(TaskUI != null && TaskUI.GetType() != taskPrefab.GetType()) {
			Destroy(TaskUI.gameObject);
			TaskUI = null;
		}
		if(TaskUI == null) {
			TaskUI = InstantiateExtensions.InstantiateAndPrepare<TaskUI>(Content, taskPrefab);
			PrepareTab(TaskUI);
		}

		TaskUI.Initialize(Task);
	}

	public void WentOutOfView() {
		if(TaskUI != null) {
			TaskUI.WentOutOfView();
		}
	}

	private void PrepareTab(MonoBehaviour tab) {
		// Zeroing anchoredPosition and sizeDelta makes the panel's rect equal to its anchors' rect
		// inside Content.
		RectTransform tabTransform = tab.transform as RectTransform;
		tabTransform.anchoredPosition = Vector2.zero;
		tabTransform.sizeDelta = Vector2.zero;
	}
}
