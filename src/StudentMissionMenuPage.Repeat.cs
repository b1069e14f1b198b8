/*
 * Opens a detail page for one mission: title, progress bar and percentage, a checkmark tinted
 * green once complete, and one row per task.
 */
using UnityEngine;
using UnityEngine.UI;
using SpiceTools;

public class StudentMissionMenuPage : SimpleMenuPage<StudentMissionMenuPage>
{
	public Text Header;
	public Slider Progress;
	public Text ProgressText;
	public Image Checkmark;
	public StudentTaskRow TaskPrefab;
	public GameObject ContentLayoutGroup;

	public static void Show(Mission mission)
	{
		Show();
		Instance.Initialize(mission);
	}

	void Initialize(Mission mission)
	{
		Header.text = mission.Title;
		Progress.value = mission.Completion;
		// Completion is a fraction; e.g. 0.456 becomes 45.6, which rounds to 46%.
		ProgressText.text = Mathf.Round (mission.Completion * 100f) + "%";
		Checkmark.color = mission.Completion >= 1f ? SiteConstants.Green : SiteConstants.Grey5;

		foreach (var task in mission.Tasks)
		{
			var row = ContentLayoutGroup.InstantiateAndPrepare(TaskPrefab);
			row.Initialize(task);
		}
	}
}
