/*
 * Fills the teacher-side mission popup. Show opens the shared page instance, and Initialize writes
 * the mission's title, completion bar, percentage and checkmark colour, then adds one
 * StudentTaskRow per task under ContentLayoutGroup.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The mission popups on teacher-side.
/// </summary>
public class StudentMissionMenuPage : SimpleMenuPage<StudentMissionMenuPage>
{
    public Text Header;
    public Slider Progress;
    public Text ProgressText;
    public Image Checkmark;
    public StudentTaskRow TaskPrefab;
    public GameObject ContentLayoutGroup;

    /// <summary>
    /// Shows the mission menu page for the given mission.
    /// </summary>
    /// <param name="mission">The mission to show</param>
    public static void Show(MissionResult mission)
    {
        SimpleMenuPage<StudentMissionMenuPage>.Show();
        MenuPage<StudentMissionMenuPage>.Instance.Initialize(mission);
    }
    
    private void Initialize(MissionResult mission)
    {
        this.Header.text = mission.Title;
        this.Progress.value = mission.Completion;
        // Completion is a 0 to 1 fraction. For example, 0.456 becomes Mathf.Round(45.6) = 46 and
        // is shown as "46%".
        this.ProgressText.text = Mathf.Round(mission.Completion * 100) + "%";
        // The checkmark turns green only once completion reaches 1; anything less stays grey.
        this.Checkmark.color = mission.Completion >= 1f ? Colors.Green : Colors.Grey5;
        foreach (var task in mission.Tasks)
        {
            StudentTaskRow row = InstantiateExtensions.InstantiateAndPrepare<StudentTaskRow>(
                this.ContentLayoutGroup, 
                this.TaskPrefab,
                false,
                null
            );
            row.Initialize(task);
        }
    }
}
