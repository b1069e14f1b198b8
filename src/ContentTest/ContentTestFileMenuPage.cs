/*
 * Lets the user choose score, backing track and click files and a track id for content testing,
 * then loads that content and hands it on. The chosen values live in one settings object that is
 * loaded once at injection and changed by each file-dialog callback and by the track id input.
 * Each path is shown shortened to at most 50 characters, while the full path is stored.
 * Confirming, by button or the Return key, passes the settings to the content loader behind a
 * waiting screen. A successful load goes to the content consumer, and a failure shows its message
 * here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace ContentTest { 
  public class ContentTestFileMenuPage : SimpleMenuPage<ContentTestFileMenuPage> {

    /// <summary>
    /// Display limit for path labels, including the three-character "..." prefix that TruncatePath
    /// adds.
    /// </summary>
    private const int MaxPathLength = 50;

    public Text ScoreFilePathText;
    public Text BackingTrackFilePathText;
    public InputField TrackIdInput;
    public Text ClickFilePathText; // path to clicks.txt
    public Text ErrorText;

    private IPrivarenContentApi contentLoader;
    private IContentConsumer contentConsumer;
    private APIService userAuthentication;
    private ContentTestMenuPage authenticationResultHandler;
    private FileSelectionDialogFactory fileSelectionDialogFactory;
    /// <summary>
    /// The single source of truth for the next load; the labels only mirror it, so every handler
    /// must update both.
    /// </summary>
    private readonly ExerciseAndTrackSettings contentSource = new ExerciseAndTrackSettings();

    [Inject]
    public void Initialize(IPrivarenContentApi contentLoader, IContentConsumer contentConsumer,
      APIService userAuthentication, 
      ContentTestMenuPage authenticationResultHandler, 
      FileSelectionDialogFactory fileSelectionDialogFactory) {
      this.contentConsumer = contentConsumer;
      this.contentLoader = contentLoader;
      this.userAuthentication = userAuthentication;
      this.authenticationResultHandler = authenticationResultHandler;
      this.fileSelectionDialogFactory = fileSelectionDialogFactory;

      // Restores the saved selections before the labels are filled, so the page reopens showing
      // the last paths and track id.
      contentSource.Load();

      BackingTrackFilePathText.text = TruncatePath(contentSource.BackingTrackPath, MaxPathLength);
      ScoreFilePathText.text = TruncatePath(contentSource.ScorePath, MaxPathLength);
      ClickFilePathText.text = TruncatePath(contentSource.ClickFilePath, MaxPathLength);
      // The "0" format writes the id as a plain integer with no decimals.
      TrackIdInput.text = contentSource.TrackId.ToString("0");
    }

    public void HandleSelectScoreFileButtonClick() {
      var extensions = new List<string>() { "gp3", "gp4", "gp5", "gpx", "xml", "mxl"};
      // The first argument becomes the filter's display name in the dialog, and the list holds the
      // accepted extensions for it.
      SelectFilePath("Score", extensions, "Upload a score file",
        HandleScoreFilePathInput);
    }

    public void HandleSelectBackingTrackButtonClick() {
      var extensions = new List<string>() { "mp3", "ogg" };
      SelectFilePath("BackingTrack", extensions, "Upload backing track",
        HandleBackingTrackFilePathInput);
 }

    public void HandleSelectClickFileButtonClick() {
      var extensions = new List<string>() { "txt" };
      SelectFilePath("clicks.txt", extensions, "Upload a click.txt file",
        HandleClickFileInput);
    }

    /// <summary>
    /// Clearing sets both the label and the setting to an empty string, so the next load runs
    /// without a click file.
    /// </summary>
    public void ClearClickFilePath() {
      var newValue = string.Empty;
      ClickFilePathText.text = newValue;
      contentSource.ClickFilePath = newValue;
    }

    /// <summary>
    /// Builds a one-entry filter map of name to extensions; if the factory returns no dialog,
    /// nothing opens and the handler is never called.
    /// </summary>
    private void SelectFilePath(string name, List<string> extensions, string title,
      Action<string> handler) {
     

      var dialog = this.fileSelectionDialogFactory.Create();
      if (dialog != null) {
        var filters = new Dictionary<string, List<string>>();
        filters.Add(name, extensions);
        dialog.OpenFileDialog(title, filters, handler);
      }
    }

    /// <summary>
    /// Input that does not parse as an integer, such as "abc" or an empty field, leaves the value
    /// at 0, so the track id becomes 0.
    /// </summary>
    public void HandleInputTrackIdDone(string id) {
      int temporaryInt = 0;
      int.TryParse(id, out temporaryInt);
      contentSource.TrackId = temporaryInt;
    }

    /// <summary>
    /// Logout is asynchronous. On success this page hides and control passes to the handler; on
    /// failure the page stays open with an error.
    /// </summary>
    public void HandleLogout() {
      userAuthentication.Logout(success => {
        if (success) {
          SimpleMenuPage<ContentTestFileMenuPage>.Hide();
          authenticationResultHandler.HandleLogout();
        } else {
          ErrorText.text = "Encountered issue with logging out";
        }
      });
    }

    protected override void Update() {
      base.Update();

      // check for enter key press
      if(Input.GetKeyDown(KeyCode.Return)) {
        // GetKeyDown is true only in the frame the key goes down, so holding Return starts just
        // one load.
        ConfirmInputs();
      }

    }

    public void ConfirmInputs() {
      // Clears any earlier error first, so a message from a previous attempt does not stay up
      // during a new load.
      ErrorText.text = string.Empty;
	  GenericWaitingScreen.ShowFor<LoadedContent>(
		this.contentLoader.LoadContent(this.contentSource), this.HandleContentLoadDone,
        this.HandleContentLoadError, "Processing...");
    }

    private void HandleContentLoadDone(LoadedContent exercise) {
      this.contentConsumer.Consume(exercise);
    }

    private void HandleContentLoadError(Exception e) {
      ErrorText.text = e.Message;
    }

    private void HandleScoreFilePathInput(string path) {
      ScoreFilePathText.text = TruncatePath(path, MaxPathLength);
      contentSource.ScorePath = path;
    }

    private void HandleBackingTrackFilePathInput(string path) {
      BackingTrackFilePathText.text = TruncatePath(path, MaxPathLength);
      contentSource.BackingTrackPath = path;
    }

    private void HandleClickFileInput(string path) {
      ClickFilePathText.text = TruncatePath(path, MaxPathLength);
      contentSource.ClickFilePath = path;
    }

    /// <summary>
    /// Keeps the end of the path, where the file name is. For example, a 60-character path with a
    /// limit of 50 gives maxLength 47 and returns "..." plus the last 47 characters, 50 in total. A
    /// path of 50 or fewer characters comes back unchanged.
    /// </summary>
    private string TruncatePath(string path, int maxPathLength = MaxPathLength) {
      var prefix = "...";
      // A limit under 3 would make maxLength negative, so it is rejected before any substring is
      // taken.
      if(maxPathLength < prefix.Length) {
        throw new ArgumentException("max path length cannot be smaller than prefix length");
      }
      var maxLength = maxPathLength - prefix.Length;
      if(path.Length > maxPathLength) {
        return prefix + path.Substring(path.Length - maxLength, maxLength);
      }
      return path;
    }

  }
}
