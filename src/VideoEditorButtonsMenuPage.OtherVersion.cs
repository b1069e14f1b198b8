/*
 * Floating button bar of the video editor that routes each EditorAction to a page working on the
 * shared VideoEditorDataHandler. Edit and Delete act at the video editor's current playback time,
 * and only while that editor page is visible. Before showing an event page, the bar closes itself
 * and passes ToggleVisibility as that page's end callback, so the bar reopens when the event page
 * finishes. End-of-test choices from a popup are turned into a completion action string on the
 * handler.
 */
using UnityEngine;

public class VideoEditorButtonsMenuPage : AnimatedMenuPage<VideoEditorButtonsMenuPage> {

    public enum EditorAction {
        OpenVideo,
        Preview,
        Edit,
        Delete,
        Save,
        Discard 
    }

    public enum TestCompletionAction{
        None,
        Completion,
        TrainingPlan,
        ShowVideo
    }
    public struct EndTestAction{
        public TestCompletionAction Type;
        public string VideoName;
        public float VideoTime;
    }

    VideoEditorDataHandler editorDataHandler;

    /// <summary>
    /// Last end action chosen, passed back to the popup so it can show the current choice; null
    /// until one is set.
    /// </summary>
    EndTestAction? currentEndAction = null;

    public static void Show(VideoEditorDataHandler editorData) {
        MenuPage<VideoEditorButtonsMenuPage>.CreateInstance();
        MenuPage<VideoEditorButtonsMenuPage>.Instance.ShowInstance(editorData);
    }

    void ShowInstance(VideoEditorDataHandler editorData) {
        editorDataHandler = editorData;
        Open();
    }

    public void DiscardMenuPage()
    {
        DestroyWhenClosed = true;
        Close();
    }
    

    public void ToggleVisibility() {
        // Reopens the bar; it is the end callback given to every event page and to the save page.
        MenuPage<VideoEditorButtonsMenuPage>.CreateInstance();
        Open();
    }

    public void ExecuteAction(EditorAction action) {
        // Stays null unless the video editor page is visible, so Edit and Delete do nothing while
        // it is hidden.
        float? currentTime = null;
        switch (action) {
            case EditorAction.OpenVideo:
                VideoSelectionMenuPage.Show(editorDataHandler, null);
                break;
            case EditorAction.Preview:
                InteractiveVideoMenuPage.Show(editorDataHandler.VideoTaskData, null, LanleTor.EvaluationServices.GetInstance().GetWelEvaluator(), true);
                break;
            case EditorAction.Edit:
                if (MenuPage<VideoEditorMenuPage>.Visible.Value == true) {
                    currentTime = MenuPage<VideoEditorMenuPage>.Instance.CurrentPlaybackTime;
                }
                if (currentTime != null) {
                    // The event at the playback time becomes the handler's CurrentEvent, which
                    // PrepareEdit then inspects to pick an event page.
                    editorDataHandler.CurrentEvent = editorDataHandler.GetEvent(currentTime.Value);
                    PrepareEdit();
                }
                break;
            case EditorAction.Delete:
                if (MenuPage<VideoEditorMenuPage>.Visible.Value == true) {
                    currentTime = MenuPage<VideoEditorMenuPage>.Instance.CurrentPlaybackTime;
                }
                if (currentTime != null) {
                    editorDataHandler.DeleteEvent(currentTime.Value);
                }
                break;
            case EditorAction.Save:
                // The bar closes before the save page opens, and ToggleVisibility brings it back
                // afterward.
                Close();
                VideoEditorSaveMenuPage.Show(editorDataHandler, ToggleVisibility);
                break;
        }
    }

    void PrepareEdit() {
        // No event at the playback time means no page opens.
        if (editorDataHandler.CurrentEvent == null) {
            return;
        }
        // Checks run in a fixed order and the first non-null payload wins, so an event carrying
        // both Options and MiniGame opens the options page.
        if (editorDataHandler.CurrentEvent.Options != null) {
            ShowOptionsPanel();
        }
        else if (editorDataHandler.CurrentEvent.MiniGame != null) {
            ShowPitchTestPanel();
        }
        else if (editorDataHandler.CurrentEvent.PitchDrawingData != null) {
            ShowPitchDrawerPanel();
        }
        else if (editorDataHandler.CurrentEvent.ChaseNote != null) {
            ShowChaseTheNotePanel();
        }
        else if (editorDataHandler.CurrentEvent.SpectrogramData != null) {
            ShowSpectrogramPanel();
        }
        else if (editorDataHandler.CurrentEvent.SongSelectionData != null){
            ShowSongSelectionPanel();
        }
    }

    public void ShowPopup() {
        VideoEditorButtonsPopupMenuPage.Show(ExecuteAction);
    }

    public void ShowOptionsPanel() {
        Close();
        VideoEditorOptionsEventMenuPage.Show(editorDataHandler, ToggleVisibility);
    }

    public void ShowPitchTestPanel() {
        Close();
        VideoEditorPitchTestMenuPage.Show(editorDataHandler, ToggleVisibility);
    }

    public void ShowPitchDrawerPanel() {
        Close();
        VideoEditorPitchDrawerMenuPage.Show(editorDataHandler, ToggleVisibility);
    }

    public void ShowSpectrogramPanel() {
        Close();
        VideoEditorSpectrogramMenuPage.Show(editorDataHandler, ToggleVisibility);
    }

    public void ShowChaseTheNotePanel() {
        Close();
        VideoEditorChaseNoteEventMenuPage.Show(editorDataHandler, ToggleVisibility);
    }
    public void ShowSongSelectionPanel() {
        Close();
        VideoEditorSongSelectionMenuPage.Show(editorDataHandler, ToggleVisibility);
    }

    public void ShowEndActionPopup(){
        VideoEditorEndActionPopupMenuPage.Show(editorDataHandler, currentEndAction, SetEndAction);
    }

    public void SetEndAction(EndTestAction? newEndAction){
        // A null choice keeps both the stored action and the handler's completion action as they
        // were. A None type stores the choice but sets no completion action.
        if(newEndAction.HasValue){
            currentEndAction = newEndAction;
            switch(currentEndAction.Value.Type){
            case TestCompletionAction.Completion:
                editorDataHandler.SetCompletionAction("[completion]:1");
                break;
            case TestCompletionAction.TrainingPlan:
                editorDataHandler.SetCompletionAction("[trainingplan]");
                break;
            case TestCompletionAction.ShowVideo:
                // Video name and time are joined with a bar, e.g. name intro and time 2.5 give
                // [video]:intro|2.5 under a culture that writes a dot as the decimal separator.
                string action = string.Format("[video]:{0}|{1}", currentEndAction.Value.VideoName, currentEndAction.Value.VideoTime);
                editorDataHandler.SetCompletionAction(action);
                break;
            }
        }
    }
}
