/*
 * A menu page that shows one task. The static Show creates the page instance and calls
 * ShowInstance, which opens the page, records the task as MissionManager.CurrentTask, sets and
 * colours the title, and places a TaskUI panel chosen by task type under Content. The page keeps
 * its panel between Show calls and replaces it only when the new task maps to a different panel
 * class.
 */
using UnityEngine;
using UnityEngine.UI;

public class TaskMenuPage : AnimatedMenuPage<TaskMenuPage> {
	
	public Text Title;

	public SongOverview SongTaskPrefab;
	public VideoTaskUI VideoTaskPrefab;
	public MiniGameTaskUI MiniGameTaskPrefab;
	public SkillTestTaskUI SkillTestTaskPrefab;
	public OnboardingTaskUI OnboardingTaskPrefab;

	ObservableReference<Task> taskProperty;

	public Task Task { get { return taskProperty.Value; } }
	public TaskUI TaskUI { get; private set; }

	public static void Show(Task task) {
		// CreateInstance runs first so that Instance is set before ShowInstance is called on it.
		CreateInstance();
		Instance.ShowInstance(task);
	}

	private void ShowInstance(Task task) {
		Open();

		MissionManager.CurrentTask = task;

		taskProperty.Value = task;
		// Skill-test titles are built from level and category, so Level 3 on "Scales" reads "Level
		// 3 skill test on Scales". Other tasks use their own title.
		if(Task.Type == "skilltest"){
			SkilltestMissionTask skillT = Task as SkilltestMissionTask;
			Title.text = "Level " + skillT.Level +" skill test on "+ skillT.Category;
		}else{
			Title.text = Task.Title;
		}
		Populate();
		ShowTaskUI();
	}

	#region Unity hooks
	protected override void Awake() {
		base.Awake();
		// The callback recolours the title from the current task.
		taskProperty = new ObservableReference<Task>(Populate);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		taskProperty.Value = null;
	}
	#endregion

	private void Populate() {
		// Grey for a locked task whatever its stars. Otherwise gold at exactly 4 stars and green
		// for any other count.
		if(Task.IsLocked) {
			Title.color = Colors.Grey6;
		}else {
			Title.color = Task.Stars == 4 ? Colors.Badges.Gold : Colors.Green;
		}
	}

	private TaskUI GetPrefab(string type) {
		// Type strings not listed here return null, which ShowTaskUI logs as an error.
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
		// On an unknown type, any existing panel stays in place without receiving the new task.
		if(taskPrefab == null) {
			Debug.LogError("Prefab not found for type " + Task.Type);
			return;
		}
		// One panel per page, made again when a later task's type maps to another prefab.
		if(TaskUI != null && TaskUI.GetType() != taskPrefab.GetType()) {
			Destroy(TaskUI.gameObject);
			TaskUI = null;
		}
		if(TaskUI == null) {
			TaskUI = InstantiateExtensions.InstantiateAndPrepare<TaskUI>(Content.transform, taskPrefab);
			PrepareTab(TaskUI);
		}

		TaskUI.Initialize(Task);
	}

	private void PrepareTab(MonoBehaviour tab) {
		// With both values at zero, the panel exactly fills the area its anchors mark out in
		// Content.
		RectTransform tabTransform = tab.transform as RectTransform;
		tabTransform.anchoredPosition = Vector2.zero;
		tabTransform.sizeDelta = Vector2.zero;
	}
}
