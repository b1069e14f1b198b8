/*
 * One row of a paged task list, showing the task's title and a type-specific panel under Content.
 * Initialize stores the task, sets the title, colours it by lock and star state, and then builds
 * or reuses the panel that matches the task type. When the row stops being the current page, the
 * scroll view calls WentOutOfView, which is forwarded to the panel.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class TaskItemView : PagedListRow<Task>
{
	[Header("Task UI")]
    public Text Title;
    public Transform Content;
	[Header("Prefabs")]
	public SongOverview SongTaskPrefab;
	public VideoTaskUI VideoTaskPrefab;
	public MiniGameTaskUI MiniGameTaskPrefab;
	public SkillTestTaskUI SkillTestTaskPrefab;
	public OnboardingTaskUI OnboardingTaskPrefab;

	private ObservableReference<Task> taskProperty;

	#region Properties

    public Task Task { get { return taskProperty.Value; } }
	public TaskUI TaskUI { get; private set; }

	#endregion

	void Awake()
	{
		// Populate is handed to the observable as its callback, so a new task value can refresh
		// the title colour without going through Initialize.
		taskProperty = new ObservableReference<Task>(Populate);
	}

    void OnDestroy()
    {
		taskProperty.Value = null;
	}
	
    #region Public Interface
    public override void Initialize(Task item)
    {
		taskProperty.Value = item;
		// For a skill test with no category, the current instrument's display string fills the
		// title, e.g. "Level 2 skill test on " followed by that string.
		if (Task.Type == "skilltest")
		{
			var skillTestTask = (SkilltestMissionTask)Task;
			Title.text = string.Format("Level {0} skill test on {1}", skillTestTask.Level,
				string.IsNullOrEmpty(skillTestTask.Category)
					? ProfileManager.CurrentInstrument.DisplayString()
					: skillTestTask.Category);
		}
		else if(Task.Type == "play_song" && Task is SongTask)
		{
			var playSongTask = (SongTask)Task;
			Title.text = playSongTask.SongData.Title;
		}
		else
		{
			Title.text = Task.Title;
		}

		// Called directly after the title is set. For play song tasks it writes the song title
		// again, and then it sets the colour.
		Populate();

        ShowTaskUI();
    }

	#endregion

	void Populate()
	{
		if (Task.Type == "play_song" && Task is SongTask)
		{
			var playSongTask = (SongTask)Task;
			Title.text = playSongTask.SongData.Title;
		}
		
		if(Task.IsLocked)
		{
			this.Title.color = Colors.Grey6;
		}
		else
        {
			// An unlocked task is gold when it has gold stars and green otherwise; a locked task
			// is grey whatever its stars.
			this.Title.color = Task.HasGoldStars ? Colors.Badges.Gold : Colors.Green;
        }
    }

    private TaskUI GetPrefab(string type)
    {
        switch (type)
        {
            case "play_song":
                return SongTaskPrefab;
            case "practice_song":
                // Practice songs log a warning but still get the song panel.
                Debug.LogWarning("The \"practice_song\" task type is not implemented");
                return SongTaskPrefab;
            case "tutorial_video":
                return VideoTaskPrefab;
            case "minigame":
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
        // The panel is created on first use, or again when the type's panel differs. Later items
        // call Initialize on the existing panel.
        if (TaskUI != null && TaskUI.GetType() != prefab.GetType())
        {
			Destroy(TaskUI.gameObject);
			TaskUI = null;
        }
        if (TaskUI == null)
        {
			TaskUI = InstantiateExtensions.InstantiateAndPrepare<TaskUI>(Content, prefab);
			PrepareTab(TaskUI);
        }

        TaskUI.Initialize(Task);
    }

    public void WentOutOfView()
    {
        if (TaskUI != null)
        {
            TaskUI.WentOutOfView();
        }
    }

	private void PrepareTab(MonoBehaviour newMenu)
    {
		RectTransform rectTransform = newMenu.transform as RectTransform;
		// With a zero sizeDelta and zero offset, the panel takes exactly the area of its anchors.
		rectTransform.anchoredPosition = Vector2.zero;
		rectTransform.sizeDelta = Vector2.zero;
    }
}
