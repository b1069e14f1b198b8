/*
 * Shows one teacher's name, styles, details and video, then reports through the callback whether
 * the user chose that teacher. The video player is created only when the page has none and is
 * reused after that. Close passes teacherSelected to the callback, and only the select button sets
 * it to true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VoiceTeacherDetailsMenuPage : AnimatedMenuPage<VoiceTeacherDetailsMenuPage>
{
    [SerializeField]
    [Header("Components")] 
    private Text nameLabel;
    [SerializeField]
    private Text detailsLabel;
    [SerializeField]
    private RectTransform videoArea;
    [SerializeField]
    private UIVideoPlayer uiVideoPlayerPrefab;
    [SerializeField]
    private Text skillsText;

    private Action<bool> teacherSelectedCallback;
    private UIVideoPlayer uiVideoPlayer;
    private bool teacherSelected;

    public static void Show(VoiceTeacher teacher, Action<bool> onTeacherSelected)
    {
        CreateInstance();
        // The static Instance is what gets shown here, not the value returned by CreateInstance.
        Instance.ShowInstance(teacher, onTeacherSelected);
    }
    
    private void ShowInstance(VoiceTeacher teacher, Action<bool> onTeacherSelected)
    {          
        if(uiVideoPlayer == null)
            uiVideoPlayer = videoArea.InstantiateAndPrepare<UIVideoPlayer>(uiVideoPlayerPrefab);

        Open();
        teacherSelectedCallback = onTeacherSelected;
        // Resetting the flag means that closing by any route other than the select button reports
        // false.
        teacherSelected = false;
        Populate(teacher);
    }

    protected override void Close()
    {
        if (teacherSelectedCallback != null)
        {
            // The callback runs before base.Close, while the page is still open.
            teacherSelectedCallback(teacherSelected);
        }
        
        base.Close();
    }
    
    public void OnSelectButtonPressed()
    {
        teacherSelected = true;
        Close();
    }

    void Populate(VoiceTeacher teacher)
    {
        // Each label is optional, and null ones are skipped.
        if (nameLabel != null)
        {
            nameLabel.text = $"{teacher.Name} ({teacher.Age})";
        }
        
        if (skillsText != null)
        {
            skillsText.text = string.Join(" - ", teacher.Styles.ToArray());
        }
        
        if (detailsLabel != null)
        {
            detailsLabel.text = teacher.Details;
        }

        if (uiVideoPlayer != null)
        {
            uiVideoPlayer.StreamURL = teacher.VideoURL;
            // The video starts streaming as soon as the page is populated.
            uiVideoPlayer.OnPlayButtonPressed();
        }
    }
}
