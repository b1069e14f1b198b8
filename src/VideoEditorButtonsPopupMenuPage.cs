/*
 * A popup of editor buttons that turns each button press into one EditorAction passed to the
 * callback given to Show, then closes itself. The callback is stored before Open, so it is already
 * set by the time any button can fire. DiscardLesson is the exception: it hides the video editor
 * page itself and sends nothing to the callback.
 */
#region Using Directives

using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

#endregion
/// <summary>
/// Popup with the interactive video editor actions: open, preview, edit, delete, save and discard.
/// </summary>
public class VideoEditorButtonsPopupMenuPage : AnimatedMenuPage<VideoEditorButtonsPopupMenuPage>
{

    /// <summary>
    /// Set only by ShowInstance; the handlers below invoke it without a null check, so Show needs a
    /// non-null callback.
    /// </summary>
    Action<VideoEditorButtonsMenuPage.EditorAction> onActionCallback;

    /// <summary> Shows the page if not already showing. </summary>
    public static void Show(Action<VideoEditorButtonsMenuPage.EditorAction> onCloseCallback)
    {
        VideoEditorButtonsPopupMenuPage menu = MenuPage<VideoEditorButtonsPopupMenuPage>.CreateInstance();
        menu.ShowInstance(onCloseCallback);
    }

    /// <summary> Show internal implementation. </summary>
    void ShowInstance(Action<VideoEditorButtonsMenuPage.EditorAction> callback)
    {
        onActionCallback = callback;
        Open();
    }

    public void OpenNewVideo()
    {
        // The action is reported before Close runs.
        onActionCallback(VideoEditorButtonsMenuPage.EditorAction.OpenVideo);
        Close();
    }

    public void PreviewLesson()
    {
        onActionCallback(VideoEditorButtonsMenuPage.EditorAction.Preview);
        Close();

    }

    public void EditEvent()
    {
        onActionCallback(VideoEditorButtonsMenuPage.EditorAction.Edit);
        Close();
    }

    public void DeleteEvent()
    {
        onActionCallback(VideoEditorButtonsMenuPage.EditorAction.Delete);
        Close();
    }

    public void SaveLesson()
    {
        onActionCallback(VideoEditorButtonsMenuPage.EditorAction.Save);
        Close();
    }

    /// <summary>
    /// Reports no action through the callback; it hides VideoEditorMenuPage directly before
    /// closing.
    /// </summary>
    public void DiscardLesson()
    {
        VideoEditorMenuPage.Hide();
        Close();
    }

}
