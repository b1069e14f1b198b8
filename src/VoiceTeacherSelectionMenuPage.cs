/*
 * Lists teachers as buttons in a grid, and pressing one opens the details page. Accepting a
 * teacher there marks the mission task complete, flags the guided mission page if it is open, and
 * closes this page. Declining returns to the grid with nothing changed.
 */
using UnityEngine;
using UnityEngine.UI;
using Privaren.Models;

public class VoiceTeacherSelectionMenuPage : AnimatedMenuPage<VoiceTeacherSelectionMenuPage>
{
    [Header("Components")] 
    [SerializeField]
    private RectTransform gridLayoutRectTransform;
    [Header("Prefabs")]
    [SerializeField] private VoiceTeacherButton voiceTeacherButtonPrefab;
    
    private VoiceTeachersList teachersData;
    private Task task;

    public static void Show(VoiceTeachersList teachers, Task missionTask)
    {
        CreateInstance().ShowInstance(teachers, missionTask);
    }

    private void ShowInstance(VoiceTeachersList teachers, Task missionTask)
    {
        teachersData = teachers;
        task = missionTask;
        
        Open();
        PopulateTeacherGrid();
    }

    public static void Hide()
    {
        // Hide does nothing when no page instance exists.
        if(Instance == null)
            return;
        
        Instance.Close();
    }

    public void OnTeacherButtonPress(VoiceTeacherButton teacherButton)
    {
        var teacher = teacherButton.VoiceTeacherData;

        VoiceTeacherDetailsMenuPage.Show(teacher, (accepted) =>
        {
            if (!accepted)
                return;

            // A completion of 1.0 marks the task fully done before the guided mission page is
            // flagged.
            task.SetCompletion(1.0f);
            if (MenuPage<GuidedMissionMenuPage>.Instance != null)
            {
                MenuPage<GuidedMissionMenuPage>.Instance.TaskRecentlyCompleted = true;
            }
          
            Close();
        });
        
    }
    
    void PopulateTeacherGrid()
    {
        for(int i = 0; i < teachersData.Teachers.Count; i++)
        {
            var data = teachersData.Teachers[i];
            
             // One button is created per teacher, in list order. Each click listener captures its
             // own button, so a press always refers to the teacher that button holds.
             var button = gridLayoutRectTransform.InstantiateAndPrepare<VoiceTeacherButton>(voiceTeacherButtonPrefab);

             button.Populate(data);
            
             var buttonComponent = button.GetComponentInChildren<Button>();
             if (buttonComponent != null)
             {
                 buttonComponent.onClick.AddListener(() =>
                 {
                     OnTeacherButtonPress(button);
                 });
             }
        }
    }
}
