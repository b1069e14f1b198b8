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
    /// Set on every Show and called without a null check, so Show needs a non-null callback.
    /// </summary>
    Action<VideoEditorButtonsMenuPage.Option> onActionCallback;

    /// <summary> Shows the page if not already showing. </summary>
    public static void Show(Action<VideoEditorButtonsMenuPage.Option> onCloseCallback)
    {
        VideoEditorButtonsPopupMenuPage menu = MenuPage<VideoEditorButtonsPopupMenuPage>.CreateInstance();
        menu.ShowInstance(onCloseCallback);
    }

    /// <summary> Show internal implementation. </summary>
    void ShowInstance(Action<VideoEditorButtonsMenuPage.Option> callback)
    {
        onActionCallback = callback;
        Open();
    }

    public void OpenNewVideo()
    {
        // Each button reports its option to the caller and then closes the popup.
        onActionCallback(VideoEditorButtonsMenuPage.Option.OpenVideo);
        Close();
    }

    public void PreviewLesson()
    {
        onActionCallback(VideoEditorButtonsMenuPage.Option.Preview);
        Close();

    }

    public void EditEvent()
    {
        onActionCallback(VideoEditorButtonsMenuPage.Option.Edit);
        Close();
    }

    public void DeleteEvent()
    {
        onActionCallback(VideoEditorButtonsMenuPage.Option.Delete);
        Close();
    }

    public void SaveLesson()
    {
        onActionCallback(VideoEditorButtonsMenuPage.Option.Save);
        Close();
    }

    public void DiscardLesson()
    {
        // Discard does not use the callback; it hides the editor page directly.
        VideoEditorMenuPage.Hide();
        Close();
    }

}
