/*
 * Shows a popup where the user picks what happens when a video ends, and returns the choice
 * through a callback. Show stores the data handler and callback, takes the pending choice from any
 * end action passed in, refreshes the label and opens the page. Each dropdown change goes to
 * OnEndActionSelected, which builds the choice at once or, for ShowVideo, waits for a video picker
 * to return. Apply passes the pending choice, which may be null, to the callback. Back passes
 * null.
 */
using System;
using Evaluation;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorEndActionPopupMenuPage : AnimatedMenuPage<VideoEditorEndActionPopupMenuPage>
{
    [SerializeField] [Header("Popup Components")]
    private Text actionSelectedText;

    private VideoEditorDataHandler editorDataHandler;

    private Action<VideoEditorButtonsMenuPage.EndActionData?> onActionCallback;

    /// <summary>
    /// Pending selection. While it is null, UpdateActionText colours the label red.
    /// </summary>
    private VideoEditorButtonsMenuPage.EndActionData? unappliedEndAction;

    public static void Show(VideoEditorDataHandler editorDataHandler, VideoEditorButtonsMenuPage.EndActionData? endAction,
        Action<VideoEditorButtonsMenuPage.EndActionData?> onActionCallback)
    {
        CreateInstance().ShowInstance(editorDataHandler, endAction, onActionCallback);
    }

    private void ShowInstance(VideoEditorDataHandler editorDataHandler, VideoEditorButtonsMenuPage.EndActionData? endAction,
        Action<VideoEditorButtonsMenuPage.EndActionData?> onActionCallback)
    {
        this.editorDataHandler = editorDataHandler;
        this.onActionCallback = onActionCallback;
        // A null endAction leaves the pending value as it was rather than clearing it.
        if (endAction.HasValue) unappliedEndAction = endAction;

        UpdateActionText();

        Open();
    }

    public override void OnBackPressed()
    {
        onActionCallback?.Invoke(null);
        base.OnBackPressed();
    }

    public void OnApplyButtonPressed()
    {
        if (onActionCallback != null)
        {
            onActionCallback.Invoke(unappliedEndAction);
            Close();
        }
        else
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE);
        }
    }

    public void OnEndActionSelected(int actionDropdownValue)
    {
        // The dropdown index is cast straight to EndActionType, so the dropdown order must match
        // the enum order.
        var actionType = (VideoEditorButtonsMenuPage.EndActionType) actionDropdownValue;
        if (actionType == VideoEditorButtonsMenuPage.EndActionType.ShowVideo)
        {
            VideoSelectionMenuPage.ConnectWithVideo(editorDataHandler, (name, time, cancelled) =>
            {
                // The choice is stored only when the picker returns without cancelling, and a null
                // time becomes TimeSpan.Zero. A cancel keeps the previous choice.
                if (!cancelled)
                    unappliedEndAction = new VideoEditorButtonsMenuPage.EndActionData
                    {
                        Type = actionType, VideoName = name, VideoTime = time ?? TimeSpan.Zero
                    };
                UpdateActionText();
            });
        }
        else
            unappliedEndAction = new VideoEditorButtonsMenuPage.EndActionData
            {
                Type = actionType,
                VideoName = null
            };

        // For ShowVideo this runs before the picker returns, so the label shows the previous
        // choice until the picker callback refreshes it.
        UpdateActionText();
    }

    public void UpdateActionText()
    {
        if (unappliedEndAction.HasValue)
        {
            var endAction = unappliedEndAction.Value;
            actionSelectedText.color = Color.black;
            // There is no default case, so a type not listed here keeps the previous text.
            switch (endAction.Type)
            {
                case VideoEditorButtonsMenuPage.EndActionType.None:
                    actionSelectedText.text = "No video end action";
                    break;
                case VideoEditorButtonsMenuPage.EndActionType.Completion:
                    actionSelectedText.text = "Video End Action: Completion";
                    break;
                case VideoEditorButtonsMenuPage.EndActionType.TrainingPlan:
                    actionSelectedText.text = "Video End Action: Training Plan";
                    break;
                case VideoEditorButtonsMenuPage.EndActionType.ShowVideo:
                    actionSelectedText.text = "Video End Action: Show Video";
                    break;
            }
        }
        else
        {
            // Only the colour changes here, and the text keeps whatever it last showed.
            actionSelectedText.color = Color.red;
        }
    }
}
