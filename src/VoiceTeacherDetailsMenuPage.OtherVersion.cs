/*
 * Shows one teacher's details and video and reports the outcome. Show reuses or creates the page,
 * builds the video player once, opens, stores the callback, clears the selection flag and fills
 * the fields. Every close path, whether Hide or the select button, runs the callback with the
 * flag, which is true only after the select button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VoiceTeacherDetailsMenuPage : AnimatedMenuPage<VoiceTeacherDetailsMenuPage>
{
    [Header("Components")]
    [SerializeField]
    private RawImage rawImage;

    [SerializeField]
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
    /// <summary>
    /// Reset on each show so that a plain close reports false.
    /// </summary>
    private bool teacherSelected;

    public static void Show(VoiceTeacherData teacherData, Action<bool> onTeacherSelected)
    {
        CreateInstance(null);
        Instance.ShowInstance(teacherData, onTeacherSelected);
    }

    private void ShowInstance(VoiceTeacherData teacherData, Action<bool> onTeacherSelected)
    {
        if (uiVideoPlayer == null)
            uiVideoPlayer = InstantiateExtensions.InstantiateUGUI<UIVideoPlayer>(videoArea, uiVideoPlayerPrefab, false);

        Open();
        
        teacherSelectedCallback = onTeacherSelected;
        teacherSelected = false;

        Populate(teacherData);
    }

    public static void Hide()
    {
        if (Instance == null) return;
        
        Instance.Close();
    }

    protected override void Close()
    {
        // The callback runs before the page's base close.
        if (teacherSelectedCallback != null)
        {
            teacherSelectedCallback(teacherSelected);
        }
        
        base.Close();
    }

    public void OnSelectButtonPressed()
    {
        teacherSelected = true;
        Close();
    }
    
    /// <summary>
    /// Each UI field is optional and skipped when unassigned; the picture is filled asynchronously.
    /// </summary>
    private void Populate(VoiceTeacherData teacherData)
    {
        if (nameLabel != null)
            nameLabel.text = $"{teacherData.Name} ({teacherData.Age})";
        
        if (skillsText != null)
            skillsText.text = string.Join(" - ", teacherData.Styles.ToArray());

        if (detailsLabel != null)
            detailsLabel.text = teacherData.Details;

        if (rawImage != null)
            teacherData.GetPicture((picture => { rawImage.texture = picture; }));
        
        if (uiVideoPlayer != null)
        {
            // Points the reused player at this teacher's video and starts it as if play were
            // pressed.
            uiVideoPlayer.StreamURL = teacherData.VideoURL;
            uiVideoPlayer.OnPlayButtonPressed();
        }
    }
}
