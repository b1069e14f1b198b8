/*
 * Shows a popup for choosing what happens when a video ends, holds the choice as a pending value
 * until Apply, and reports it to the caller through a callback. Show passes the data handler and
 * callback to the page and opens it. UI buttons call OnEndActionSelected with an integer type,
 * which rebuilds the pending action; for the ShowVideo type it first waits on the video selection
 * page. UpdateActionText mirrors the pending action in the label after each change. Apply sends
 * the pending action to the callback and closes, while back sends null so the caller can tell a
 * cancel from a choice.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorEndActionPopupMenuPage : AnimatedMenuPage<VideoEditorEndActionPopupMenuPage>
{
    [Header("Popup Components")]
    [SerializeField] private Text actionSelectedText;

    private VideoEditorDataHandler editorDataHandler;
    private Action<VideoEditorButtonsMenuPage.EndAction?> onActionCallback;

    /// <summary>
    /// Pending choice shown in the label; null means nothing is chosen, which UpdateActionText
    /// marks by turning the label red.
    /// </summary>
    private VideoEditorButtonsMenuPage.EndAction? unappliedEndAction;

    public static void Show(VideoEditorDataHandler localEditorDataHandler,
                            VideoEditorButtonsMenuPage.EndAction? currentAction,
                            Action<VideoEditorButtonsMenuPage.EndAction?> localOnActionCallback)
    {
        // Create instance if it doesn't exist
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, currentAction, localOnActionCallback);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler,
                      VideoEditorButtonsMenuPage.EndAction? currentAction,
                      Action<VideoEditorButtonsMenuPage.EndAction?> localOnActionCallback)
    {
        editorDataHandler = localEditorDataHandler;
        onActionCallback = localOnActionCallback;
        // A null currentAction leaves the field with whatever it already held, so the label can
        // still show an earlier choice.
        if (currentAction != null)
        {
            unappliedEndAction = currentAction;
        }

        UpdateActionText();

        Open();
    }

    public override void OnBackPressed()
    {
        if (onActionCallback != null)
        {
            // Null tells the caller the popup was dismissed without applying.
            onActionCallback(null);
        }

        base.OnBackPressed();
    }

    public void OnApplyButtonPressed()
    {
        if (onActionCallback != null)
        {
            // The pending value may itself be null if nothing was chosen; it is passed on
            // unchanged.
            onActionCallback(unappliedEndAction);
            Close();
        }
        else
        {
            // Show warning
            Helpers.ShowWarning();
        }
    }

    public void OnEndActionSelected(int type)
    {
        // The integer comes from the UI and is cast straight to the enum, so each button's
        // argument must match an EndActionType value.
        VideoEditorButtonsMenuPage.EndActionType selectedActionType = (VideoEditorButtonsMenuPage.EndActionType)type;

        // Try to open the video selection popup
        if (selectedActionType == VideoEditorButtonsMenuPage.EndActionType.ShowVideo)
        {
            VideoSelectionMenuPage.ConnectWithVideo(editorDataHandler, (currentVideoName, videoTime, closedEarly) =>
            {
                // Closing the video selection early keeps the previous pending action; only a
                // completed selection replaces it with the chosen video name and time.
                if (!closedEarly)
                {
                    unappliedEndAction = new VideoEditorButtonsMenuPage.EndAction
                                         {
                                             Type = selectedActionType,
                                             VideoName = currentVideoName,
                                             VideoTime = videoTime
                                         };
                }

                // This runs when the selection page calls back, later than the refresh below, so
                // the label is updated here again.
                UpdateActionText();
            });
        }
        else
        {
            unappliedEndAction = new VideoEditorButtonsMenuPage.EndAction
                                 {
                                     Type = selectedActionType,
                                     VideoName = null
                                 };
        }

        UpdateActionText();
    }

    public void UpdateActionText()
    {
        if (unappliedEndAction != null)
        {
            VideoEditorButtonsMenuPage.EndAction action = unappliedEndAction.Value;

            actionSelectedText.color = Color.black;

            switch (action.Type)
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
            // The text is left as it was; only the colour signals the missing choice.
            actionSelectedText.color = Color.red;
        }
    }
}
