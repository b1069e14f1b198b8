/*
 * Shows a popup for creating or editing one option button: its title, its filled or outline style
 * and its action. ButtonData is a struct, so edits here act on a copy and reach the event page
 * only when Apply hands it to the callback. SetAction either sets the action type at once or opens
 * a time or video picker, whose callback later writes the type, payload and action string. Back
 * sends null so the caller can drop its edit index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorOptionsPopupMenuPage : AnimatedMenuPage<VideoEditorOptionsPopupMenuPage>
{
    #region Fields

    [SerializeField] [Header("Popup Components")]
    private InputField popupName;

    [SerializeField] private Switch popupSwitch;
    [SerializeField] private Text actionLabel;

    private VideoEditorDataHandler editorDataHandler;

    private Action<VideoEditorOptionsEventMenuPage.ButtonData?> onActionCallback;

    private VideoEditorOptionsEventMenuPage.ButtonData buttonData;

    /// <summary>
    /// Action type picked in the dropdown. It is kept so the picker callbacks know which type to
    /// store when a time or video comes back.
    /// </summary>
    private VideoEditorOptionsEventMenuPage.OptionActions? videoSelectionCachedActionType;

    #endregion

    #region Methods

    public static void Show(VideoEditorDataHandler editorDataHandler, VideoEditorOptionsEventMenuPage.ButtonData? buttonData,
        Action<VideoEditorOptionsEventMenuPage.ButtonData?> onActionCallback)
    {
        CreateInstance().ShowInstance(editorDataHandler, buttonData, onActionCallback);
    }

    private void ShowInstance(VideoEditorDataHandler editorDataHandler, VideoEditorOptionsEventMenuPage.ButtonData? buttonData,
        Action<VideoEditorOptionsEventMenuPage.ButtonData?> onActionCallback)
    {
        this.editorDataHandler = editorDataHandler;
        if (buttonData.HasValue)
        {
            this.buttonData = buttonData.Value;
            popupName.text = this.buttonData.Name;
            popupSwitch.Value = this.buttonData.Filled;
        }
        else
            this.buttonData = new VideoEditorOptionsEventMenuPage.ButtonData();

        // A new ButtonData starts with type None and a null Action, which this call turns into an
        // empty string. That keeps the Length check in Apply from reading a null.
        UpdateActionLabel();
        this.onActionCallback = onActionCallback;

        Open();
    }

    public override void OnBackPressed()
    {
        onActionCallback?.Invoke(null);
        base.OnBackPressed();
    }

    public void OnApplyButtonPressed()
    {
        // Name and style are read from the controls only here, so changes to them take effect on
        // Apply.
        buttonData.Name = popupName.text;
        buttonData.Filled = popupSwitch.Value;
        // An option needs both a title and an action string. Type None leaves Action empty, so
        // such a button cannot be applied.
        if (onActionCallback != null && buttonData.Name.Length > 0 && buttonData.Action.Length > 0)
        {
            onActionCallback.Invoke(buttonData);
            Close();
        }
        else
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE);
        }
    }

    public void SetAction(int value)
    {
        videoSelectionCachedActionType = (VideoEditorOptionsEventMenuPage.OptionActions) value;
        switch (videoSelectionCachedActionType.Value)
        {
            // Goto and ShowVideo keep the old type until their pickers call back; all other types
            // are set right away.
            case VideoEditorOptionsEventMenuPage.OptionActions.Goto:
            {
                var eventDataHandler = editorDataHandler.GetEvent();
                VideoDetailsMenuPage.Show(eventDataHandler, null, true, CurrentVideoSelectionCallback);
                break;
            }
            case VideoEditorOptionsEventMenuPage.OptionActions.ShowVideo:
                VideoSelectionMenuPage.ConnectWithVideo(editorDataHandler, VideoSelectionCallback);
                break;
            default:
                buttonData.Data.Type = videoSelectionCachedActionType.Value;
                break;
        }

        // For Goto and ShowVideo this still shows the previous action, because the type only
        // changes in the callbacks.
        UpdateActionLabel();
    }

    public void UpdateActionLabel()
    {
        switch (buttonData.Data.Type)
        {
            case VideoEditorOptionsEventMenuPage.OptionActions.None:
                actionLabel.text = "No action";
                buttonData.Action = string.Empty;
                break;
            // ShowVideo and Goto keep the Action string that the picker callbacks set.
            case VideoEditorOptionsEventMenuPage.OptionActions.ShowVideo:
                actionLabel.text = "Action: Show Video";
                break;
            case VideoEditorOptionsEventMenuPage.OptionActions.Completion:
                actionLabel.text = "Action: Completion";
                buttonData.Action = "[completion]:1";
                break;
            case VideoEditorOptionsEventMenuPage.OptionActions.Continue:
                actionLabel.text = "Action: Continue";
                buttonData.Action = "[continue]";
                break;
            case VideoEditorOptionsEventMenuPage.OptionActions.Goto:
                actionLabel.text = "Action: GoTo";
                break;
        }
    }

    public void CurrentVideoSelectionCallback(TimeSpan time)
    {
        if (videoSelectionCachedActionType != null)
        {
            buttonData.Data.Type = (VideoEditorOptionsEventMenuPage.OptionActions) videoSelectionCachedActionType;
            buttonData.Data.ExtraData = time.ToString();
            // A pick at 90 seconds gives "[goto]:00:01:30", which LoadButtons parses back to
            // ExtraData "00:01:30".
            buttonData.Action = $"{"[goto]:"}{time}";
        }
        
        UpdateActionLabel();
    }

    public void VideoSelectionCallback(string videoName, TimeSpan? time, bool cancelled)
    {
        // A null time leaves the previous action in place.
        if (videoSelectionCachedActionType != null && time != null)
        {
            buttonData.Data.Type = (VideoEditorOptionsEventMenuPage.OptionActions) videoSelectionCachedActionType;
            // Video name and time are joined by '|': "intro" at 5s gives ExtraData
            // "intro|00:00:05" and Action "[video]:intro|00:00:05".
            buttonData.Data.ExtraData = $"{videoName}|{time.ToString()}";
            buttonData.Action = $"{"[video]:"}{buttonData.Data.ExtraData}";
        }
        UpdateActionLabel();
    }

    #endregion
}
