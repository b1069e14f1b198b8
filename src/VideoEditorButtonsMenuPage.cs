/*
 * Drives the editor's button bar and routes each button to the page or action behind it.
 * ExecuteAction covers opening, previewing, editing, deleting and saving; Edit and Delete read the
 * current playback time from the editor page and act on the event at that time. Each panel opener
 * closes this bar and passes Open as the return callback, so the bar comes back when that panel
 * finishes. The end-of-video action is kept in currentEndAction and turned into a text command on
 * the data handler.
 */
using System;

public class VideoEditorButtonsMenuPage : AnimatedMenuPage<VideoEditorButtonsMenuPage>
{
  public enum EditorAction
  {
    OpenVideo,
    Preview,
    Edit,
    Delete,
    Save,
    Discard
  }

  public enum EndActionType
  {
    None,
    Completion,
    TrainingPlan,
    ShowVideo
  }

  public struct EndActionData
  {
    public EndActionType Type;
    public string VideoName;
    public TimeSpan VideoTime;
  }

  private VideoEditorDataHandler editorDataHandler;
  /// <summary>
  /// Null until the end-action popup returns a value; passed back into the popup so it can show the
  /// current choice.
  /// </summary>
  private EndActionData? currentEndAction;

  public static void Show(VideoEditorDataHandler dataHandler)
  {
    MenuPage<VideoEditorButtonsMenuPage>.CreateInstance().ShowInstance(dataHandler);
  }

  private void ShowInstance(VideoEditorDataHandler dataHandler)
  {
    editorDataHandler = dataHandler;
    Open();
  }

  public void DiscardMenuPage()
  {
    // Marks the page to be destroyed rather than kept once closed.
    DestroyWhenClosed = true;
    Close();
  }

  public void ExecuteAction(EditorAction action)
  {
    TimeSpan? nullable = null;
    switch (action)
    {
      case EditorAction.OpenVideo:
        VideoSelectionMenuPage.Show(editorDataHandler);
        break;
      case EditorAction.Preview:
        InteractiveVideoMenuPage.Show(editorDataHandler.VideoTaskData, null, true);
        break;
      case EditorAction.Edit:
        // Edit and Delete only act while the editor page is visible; otherwise the time stays null
        // and nothing happens.
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
          nullable = MenuPage<VideoEditorMenuPage>.Instance.CurrentPlaybackTime;
        if (nullable.HasValue)
        {
          editorDataHandler.CurrentEvent = editorDataHandler.GetEventAt(nullable.Value);
          PrepareEdit();
          break;
        }
        break;
      case EditorAction.Delete:
        if (MenuPage<VideoEditorMenuPage>.Visible.Value)
          nullable = MenuPage<VideoEditorMenuPage>.Instance.CurrentPlaybackTime;
        if (nullable.HasValue)
        {
          editorDataHandler.DeleteEventAt(nullable.Value);
          break;
        }
        break;
      case EditorAction.Save:
        // The bar closes first and reopens through the Open callback once the save page is done.
        Close();
        VideoEditorSaveMenuPage.Show(editorDataHandler, Open);
        break;
    }
  }

  /// <summary>
  /// Checks event fields in a fixed order and opens the panel for the first one that is set, so an
  /// event holding both Options and MiniGame opens only the options panel. An event with none of
  /// them set opens nothing. ShowGenericPanel is never chosen from here.
  /// </summary>
  private void PrepareEdit()
  {
    if (editorDataHandler.CurrentEvent == null)
      return;
    if (editorDataHandler.CurrentEvent.Options != null)
    {
      ShowOptionsPanel();
    }
    else if (editorDataHandler.CurrentEvent.MiniGame != null)
    {
      ShowPitchTestPanel();
    }
    else if (editorDataHandler.CurrentEvent.PitchDrawingData != null)
    {
      ShowPitchDrawerPanel();
    }
    else if (editorDataHandler.CurrentEvent.ChaseNote != null)
    {
      ShowChaseTheNotePanel();
    }
    else if (editorDataHandler.CurrentEvent.SpectrogramData != null)
    {
      ShowSpectrogramPanel();
    }
    else
    {
      if (editorDataHandler.CurrentEvent.SongSelectionData == null)
        return;
      ShowSongSelectionPanel();
    }
  }

  public void ShowPopup()
  {
    VideoEditorButtonsPopupMenuPage.Show(ExecuteAction);
  }

  public void ShowOptionsPanel()
  {
    Close();
    VideoEditorOptionsEventMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowPitchTestPanel()
  {
    Close();
    VideoEditorPitchTestMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowPitchDrawerPanel()
  {
    Close();
    VideoEditorPitchDrawerMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowSpectrogramPanel()
  {
    Close();
    VideoEditorSpectrogramMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowGenericPanel()
  {
    Close();
    VideoEditorGenericEventMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowChaseTheNotePanel()
  {
    Close();
    VideoEditorChaseNoteEventMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowSongSelectionPanel()
  {
    Close();
    VideoEditorSongSelectionMenuPage.Show(editorDataHandler, Open);
  }

  public void ShowEndActionPopup()
  {
    VideoEditorEndActionPopupMenuPage.Show(editorDataHandler, currentEndAction, SetEndAction);
  }

  public void SetEndAction(EndActionData? endAction)
  {
    // A null result leaves both the stored action and the end command unchanged.
    if (!endAction.HasValue)
      return;
    currentEndAction = endAction;
    // The None type is stored but matches no case, so no end command is set for it.
    switch (currentEndAction.Value.Type)
    {
      case EndActionType.Completion:
        editorDataHandler.SetEndCommand("[completion]:1");
        break;
      case EndActionType.TrainingPlan:
        editorDataHandler.SetEndCommand("[trainingplan]");
        break;
      case EndActionType.ShowVideo:
        // The TimeSpan uses its default format; for example, VideoTime of 65 seconds gives
        // "[video]:clip|00:01:05".
        string command = $"[video]:{currentEndAction.Value.VideoName}|{currentEndAction.Value.VideoTime}";
        editorDataHandler.SetEndCommand(command);
        break;
    }
  }
}
