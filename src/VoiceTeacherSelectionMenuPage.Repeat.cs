/*
 * Lets the user pick a teacher. Show stores the teacher list and a mission task, opens the page,
 * and adds one button per teacher. A click opens the details page. Only a confirmed selection
 * completes the task, flags the guided mission page if it exists, and closes this page; declining
 * leaves it open.
 */
using UnityEngine;
using UnityEngine.UI;

public class VoiceTeacherSelectionMenuPage : AnimatedMenuPage<VoiceTeacherSelectionMenuPage>
{
    [Header("Components")]
    [SerializeField]
    private RectTransform gridLayoutRectTransform;
    
    [SerializeField]
    [Header("Prefabs")]
    private VoiceTeacherButton voiceTeacherButtonPrefab;

    private VoiceTeachersData teachersData;
    private Task task;

    public static void Show(VoiceTeachersData teachers, Task missionTask)
    {
        CreateInstance(null);
        Instance.ShowInstance(teachers, missionTask);
    }

    private void ShowInstance(VoiceTeachersData teachers, Task missionTask)
    {
        teachersData = teachers;
        task = missionTask;
        
        Open();

        PopulateTeacherGrid();
    }

    public static void Hide()
    {
        if (Instance == null) return;
        
        Instance.Close();
    }

    public void OnTeacherButtonPress(VoiceTeacherButton teacherButton)
    {
        var teacherData = teacherButton.VoiceTeacherData;

        VoiceTeacherDetailsMenuPage.Show(teacherData, (selected => {
            // The details page reports on every close, so the false case returns and keeps this
            // page open.
            if (!selected)
            {
                return;
            }

            task.Completion = 1f;

            if (MenuPage<GuidedMissionMenuPage>.Instance != null)
            {
                MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
            }
            
            Close();
        }));
    }
    
    private void PopulateTeacherGrid()
    {
        // Buttons are added under the grid without removing any already there.
        for (int i = 0; i < teachersData.Teachers.Count; ++i)
        {
            var teacherData = teachersData.Teachers[i];

            VoiceTeacherButton teacherButton = InstantiateExtensions.InstantiateUGUI(gridLayoutRectTransform, voiceTeacherButtonPrefab, false);
            
            teacherButton.Populate(teacherData);
            
            var button = teacherButton.GetComponentInChildren<Button>();
            if (button != null)
            {
                // The button is captured per iteration, so each listener reports its own teacher.
                button.onClick.AddListener(() => { OnTeacherButtonPress(teacherButton); });
            }
        }
    }
}
