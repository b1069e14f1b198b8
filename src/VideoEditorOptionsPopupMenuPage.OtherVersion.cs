/*
 * Edits one option button in a popup: its title, filled style and action. ShowInstance loads the
 * given data or starts from a blank struct. UpdateActionLabel derives the action string from the
 * action type each time the type changes. Goto and ShowVideo wait for a time or video to be picked
 * on another page before taking the type, and their callbacks write the selection into ExtraData.
 * Apply copies the inputs into the data and returns it through the callback only when both the
 * title and the action string are non-empty; back returns null.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorOptionsPopupMenuPage : AnimatedMenuPage<VideoEditorOptionsPopupMenuPage>
{
    [SerializeField]
    [Header("Popup Components")]
    private InputField popupName;
    [SerializeField]
    private Switch popupSwitch;
    [SerializeField]
    private Text actionLabel;

    VideoEditorDataHandler editorDataHandler;
    Action<VideoEditorOptionsEventMenuPage.ButtonData?> onActionCallback;
    VideoEditorOptionsEventMenuPage.ButtonData buttonData;

    /// <summary>
    /// Type asked for in SetAction, held until the selection page answers so that the callbacks
    /// know which type to store.
    /// </summary>
    VideoEditorOptionsEventMenuPage.ActionType? videoSelectionCachedActionType;

    public static void Show(VideoEditorDataHandler localEditorDataHandler,
            VideoEditorOptionsEventMenuPage.ButtonData? data,
            Action<VideoEditorOptionsEventMenuPage.ButtonData?> localOnActionCallback)
    {
        // Create instance if it doesn't exist
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, data, localOnActionCallback);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler,
            VideoEditorOptionsEventMenuPage.ButtonData? currentData,
            Action<VideoEditorOptionsEventMenuPage.ButtonData?> localOnActionCallback)
    {
        editorDataHandler = localEditorDataHandler;
        if (currentData != null)
        {
            buttonData = currentData.Value;
            popupName.text = buttonData.Name;
            popupSwitch.Value = buttonData.Filled;
        }
        else
        {
            // A blank struct has type None, so UpdateActionLabel below sets its action string to
            // empty.
            buttonData = new VideoEditorOptionsEventMenuPage.ButtonData();
        }

        UpdateActionLabel();
        onActionCallback = localOnActionCallback;

        Open();
    }

    public override void OnBackPressed()
    {
        if (onActionCallback != null)
        {
            onActionCallback(null);
        }

        base.OnBackPressed();
    }

    public void OnApplyButtonPressed()
    {
        buttonData.Name = popupName.text;
        buttonData.Filled = popupSwitch.Value;

        // With type None the action string is empty and this check fails, so a button needs an
        // action as well as a title before it is returned.
        if (onActionCallback != null && buttonData.Name.Length > 0 && buttonData.Action.Length > 0)
        {
            onActionCallback(buttonData);
            Close();
        }
        else
        {
            // Show warning
            Helpers.ShowWarning();
        }
    }

    public void SetAction(int actionType)
    {
        videoSelectionCachedActionType = (VideoEditorOptionsEventMenuPage.ActionType)actionType;

        // Goto and ShowVideo leave the type unchanged until their callback runs, so the label
        // updated below still shows the previous action; other types apply at once.
        switch (videoSelectionCachedActionType)
        {
            // Open video selection
            case VideoEditorOptionsEventMenuPage.ActionType.Goto:
                VideoLibrary currentLibraryData = editorDataHandler.GetCurrentLibrary();
                VideoDetailsMenuPage.Show(currentLibraryData, null, true, CurrentVideoSelectionCallback);
                break;
            case VideoEditorOptionsEventMenuPage.ActionType.ShowVideo:
                VideoSelectionMenuPage.ConnectWithVideo(editorDataHandler, VideoSelectionCallback);
                break;
            default:
                buttonData.Data.Type = videoSelectionCachedActionType.Value;
                break;
        }

        UpdateActionLabel();
    }

    public void UpdateActionLabel()
    {
        // Each case writes both the label and the prefix that
        // VideoEditorOptionsEventMenuPage.LoadButtons recognises. An integer outside the enum
        // matches no case and leaves both unchanged.
        switch (buttonData.Data.Type)
        {
            case VideoEditorOptionsEventMenuPage.ActionType.None:
                actionLabel.text = "No action";
                buttonData.Action = string.Empty;
                break;
            case VideoEditorOptionsEventMenuPage.ActionType.ShowVideo:
                actionLabel.text = "Action: Show Video";
                buttonData.Action = "[video]:";
                break;
            case VideoEditorOptionsEventMenuPage.ActionType.Completion:
                actionLabel.text = "Action: Completion";
                buttonData.Action = "[completion]:1";
                break;
            case VideoEditorOptionsEventMenuPage.ActionType.Continue:
                actionLabel.text = "Action: Continue";
                buttonData.Action = "[continue]";
                break;
            case VideoEditorOptionsEventMenuPage.ActionType.Goto:
                actionLabel.text = "Action: GoTo";
                buttonData.Action = "[goto]:";
                break;
        }
    }

    public void CurrentVideoSelectionCallback(float videoTime)
    {
        // A time of -1 counts as no selection and leaves the action as it was.
        if (videoSelectionCachedActionType != null && videoTime != -1)
        {
            buttonData.Data.Type = videoSelectionCachedActionType.Value;
            // Stores the picked time alone, so 42.5 becomes "42.5".
            buttonData.Data.ExtraData = videoTime.ToString();
        }

        UpdateActionLabel();
    }

    public void VideoSelectionCallback(string s, float videoTime, bool closeEarly)
    {
        if (videoSelectionCachedActionType != null && videoTime != -1)
        {
            buttonData.Data.Type = videoSelectionCachedActionType.Value;
            // Joins the video name and time with a bar: a name of intro at 12.5 gives
            // "intro|12.5".
            buttonData.Data.ExtraData = string.Format("{0}|{1}", s, videoTime.ToString());
        }

        UpdateActionLabel();
    }
}
