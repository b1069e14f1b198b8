/*
 * Full-page view of a single task, opened through the static Show, which creates the page instance
 * and then fills it. ShowInstance opens the page, marks the task as opened, sets the title and its
 * colour, and then places a panel that matches the task type. The current panel is kept when its
 * class fits and replaced otherwise. The prefab choice and panel reuse follow the same rules as
 * the list rows.
 */
using System;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class TaskMenuPage : AnimatedMenuPage<TaskMenuPage>
{
	[Header("Task UI")]
	public Text Title;

	[Header("Task Prefabs")]
	public SongOverview SongTaskPrefab;
	public VideoTaskUI VideoTaskPrefab;
	public MiniGameTaskUI MiniGameTaskPrefab;
	public SkillTestTaskUI SkillTestTaskPrefab;
	public OnboardingTaskUI OnboardingTaskPrefab;

	private ObservableReference<Task> taskProperty;

	#region Properties
	public Task Task { get{ return taskProperty.Value; } }
	public TaskUI TaskUI { get; private set; }
	#endregion
	
	public static void Show(Task task)
	{
		CreateInstance();
		Instance.ShowInstance(task);
	}
	
	void ShowInstance(Task task)
	{
		this.Open();
		
		// The task is marked opened each time the page shows it, before any UI is filled.
		task.SetOpened();
		taskProperty.Value = task;
		if (Task.Type == "skilltest")
		{
			var skillTestTask = (SkillTestTask)Task;
			// The category is used as given, with no fallback to the current instrument as the
			// list row has.
			Title.text = "Level " + skillTestTask.Level + " skill test on " + skillTestTask.Category;
		}
		else if(Task.Type == "play_song" && Task is PlaySongTask)
		{
			var playSongTask = (PlaySongTask)Task;
			Title.text = playSongTask.SongData.Title;
		}
		else
		{
			this.Title.text = Task.Title;
		}
		Populate();
		ShowTaskUI();
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		taskProperty = new ObservableReference<Task>(Populate);
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		taskProperty.Value = null;
	}
	
	void Populate()
	{
		if (Task.Type == "play_song" && Task is PlaySongTask)
		{
			var playSongTask = (PlaySongTask)Task;
			Title.text = playSongTask.SongData.Title;
		}
		
		if(Task.IsLocked)
		{
			this.Title.color = Colors.Grey6;
		}
		else
        {
			// Gold needs exactly 4 stars; any other count on an unlocked task gives green.
			this.Title.color = Task.Stars == 4 ? Colors.Badges.Gold : Colors.Green;
        }
    }
	
    private TaskUI GetPrefab(string type)
    {
        switch (type)
        {
            case "play_song":
                return SongTaskPrefab;
            case "practice_song":
                Debug.LogWarning("The \"practice_song\" task type is not implemented");
                return SongTaskPrefab;
            case "tutorial_video":
                return VideoTaskPrefab;
            case "minigame":
		    // These task types share the mini-game panel here.
		    case "action":
            case "interactive_video":
            case "teacher_selection":
                return MiniGameTaskPrefab;
            case "skilltest":
                return SkillTestTaskPrefab;
            case "onboarding":
                return OnboardingTaskPrefab;
            default:
				return null;
        }
    }
    
    private void ShowTaskUI()
    {
        TaskUI prefab = GetPrefab(Task.Type);
		if(prefab == null )
		{
			Debug.LogError("Prefab not found for type " + Task.Type);
			return;
		}
        // The panel is created once and reused across later Show calls of the same kind.
        if (TaskUI != null && TaskUI.GetType() != prefab.GetType())
        {
			Destroy(TaskUI.gameObject);
			TaskUI = null;
        }
        if (TaskUI == null)
        {
			TaskUI = InstantiateAndPrepare<TaskUI>(Content.transform, prefab);
			PrepareTab(TaskUI);
        }
        
        TaskUI.Initialize(Task);
    }

	private void PrepareTab(MonoBehaviour newMenu)
    {
		// Zeroing anchoredPosition and sizeDelta fits the panel to its anchor area.
		RectTransform rectTransform = newMenu.transform as RectTransform;
		rectTransform.anchoredPosition = Vector2.zero;
		rectTransform.sizeDelta = Vector2.zero;
    }
}
