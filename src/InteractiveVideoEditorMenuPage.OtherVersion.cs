/*
 * Drives a lesson editor menu and a block-breaker level designer, both built on animated menu
 * pages. The lesson page holds one VideoEditorDataHandler, fills it either fresh or from a chosen
 * JSON file, and hands it with its error callback to the video selection page. The designer page
 * keeps a BreakOutGameData in step with its sliders and its list of step widgets, and writes that
 * data as JSON to the desktop. Each step widget reports its own removal back to the designer
 * through the callback it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;


public class InteractiveVideoEditorMenuPage : AnimatedMenuPage<InteractiveVideoEditorMenuPage>
{
    [SerializeField] private GameObject errorMessage;
    private int currentSelectedVideo;
    private int currentVideoEdition;

    /// <summary>
    /// Created in Awake so it exists before Show or any button uses it; ResetEditorData replaces
    /// it, and later pages receive whichever handler is current.
    /// </summary>
    private VideoEditorDataHandler editorDataHandler;


    protected override void Awake()
    {
        base.Awake();
        editorDataHandler = new VideoEditorDataHandler();
    }

    /// <summary>
    /// The page opens before any reset; with resetData false the handler already held by the
    /// instance is kept.
    /// </summary>
    public static void Show(bool resetData = false)
    {
        var page = MenuPage<InteractiveVideoEditorMenuPage>.CreateInstance(null);
        page.Open();

        if (resetData)
        {
            page.ResetEditorData();
        }
    }

    public void Hide()
    {
        // Set before Close so the close sees the flag.
        DestroyWhenClosed = true;
        Close();
    }

    public void ResetEditorData()
    {
        editorDataHandler = new VideoEditorDataHandler();
    }

    /// <summary>
    /// Has the shape of the error callback given to VideoSelectionMenuPage; message and time are
    /// ignored and only showError decides whether the panel appears. The panel is hidden again
    /// whenever a lesson is created or opened.
    /// </summary>
    public void ConnectionError(string message, TimeSpan? time, bool showError)
    {
        if (showError)
        {
            errorMessage.SetActive(true);
        }
    }

    public void CreateLesson()
    {
        errorMessage.SetActive(false);
        editorDataHandler.CreateNewLesson();
        VideoSelectionMenuPage.Show(editorDataHandler, ConnectionError);
    }

    public void OpenLesson()
    {
        errorMessage.SetActive(false);

        // One dialog filter entry, labelled VideoLesson, that allows only .json files.
        var filter = new Dictionary<string, List<string>>
        {
            { "VideoLesson", new List<string> {"json"} }
        };

        var fileDialog = FileDialogFactory.Create();
        // If the factory returns null, no dialog opens and the press does nothing.
        if (fileDialog != null)
        {
            fileDialog.OpenFileDialog("Select a Lesson", filter, HandleFileSelected);
        }
    }

    private void HandleFileSelected(string filePath)
    {
        // A null or empty path leaves the handler untouched and opens no page.
        if (string.IsNullOrEmpty(filePath))
        {
            return;
        }

        // The text is loaded into the handler before the selection page is shown, so that page
        // sees the loaded lesson; File.ReadAllText throws if the file is missing or unreadable.
        string text = File.ReadAllText(filePath);
        editorDataHandler.LoadInfo(text);
        VideoSelectionMenuPage.Show(editorDataHandler, ConnectionError);
    }
    
    public void BreakOutDesigner()
    {
        BreakOutEditorMenuPage.Show();
    }

    public void ChaseTheNoteDesigner()
    {
        ChaseVoiceNoteEditorMenuPage.Show();
    }
}

/// <summary>
/// The sliders set the grid size, the plus and minus buttons pick the value for each new step, and
/// the steps together with the voice range decide the note range shown.
/// </summary>
public class BreakOutEditorMenuPage : AnimatedMenuPage<BreakOutEditorMenuPage>
{
    [SerializeField] private RectTransform playArea = null;
    [SerializeField] private BreakOutBlocks blocks = null;
    [SerializeField] private BreakOutNoteRange noteRange = null;
    [SerializeField] private Slider rowsSlider = null;
    [SerializeField] private Slider colsSlider = null;
    [SerializeField] private Text colsText = null;
    [SerializeField] private Text rowsText = null;
    [SerializeField] private ScrollRect scroll = null;
    [SerializeField] private InputField filenameInput = null;
    
    [SerializeField] private Text startReferenceLabel = null;
    [SerializeField] private BreakOutStep breakOutStepPrefab = null;
    [SerializeField] private RectTransform content = null;

    private const string RowsTextString = "Rows: {0}";
    private const string ColsTextString = "Columns: {0}";
    /// <summary>
    /// Value given to the next created step; it starts at 0 and has no bounds, so pressing minus
    /// can take it below zero.
    /// </summary>
    private int startReference;

    private BreakOutGameData data;
    /// <summary>
    /// Widgets kept in the same order as data.Steps; RemoveStep uses one index for both lists, so
    /// entries must be added to and removed from them together.
    /// </summary>
    private List<BreakOutStep> steps;


    public static void Show()
    {
        var page = MenuPage<BreakOutEditorMenuPage>.CreateInstance(null);
        page.ShowInstance();
    }
    
    protected override void Awake()
    {
        base.Awake();
        steps = new List<BreakOutStep>();
    }

    /// <summary>
    /// Builds a fresh data object on each show, reads the sliders rounded to whole numbers (4.6
    /// gives 5), draws the first grid and sets the note range to 0..127 before applying the Low
    /// voice range.
    /// </summary>
    private void ShowInstance()
    {
        Open();

        data = new BreakOutGameData();
        data.Steps = new List<int>();
        blocks.Initialize(playArea.rect);
        noteRange.Initialize(playArea.rect.height);
        
        data.NumCols = Mathf.RoundToInt(colsSlider.value);
        colsText.text = string.Format(ColsTextString, data.NumCols);

        data.NumRows = Mathf.RoundToInt(rowsSlider.value);
        rowsText.text = string.Format(RowsTextString, data.NumRows);

        blocks.CreateBlocks(data.NumRows, data.NumCols, 0f);

        noteRange.SetRangeManually(0, 127);
        data.VoiceRangeFrom = VocalRange.Low;
        UpdateNoteRange();
    }

    /// <summary>
    /// Rebuilds the whole grid; ClearBlocks runs first so blocks from the old size do not remain.
    /// </summary>
    public void OnRowsChanged(float value)
    {
        data.NumRows = Mathf.RoundToInt(value);
        blocks.ClearBlocks();
        blocks.CreateBlocks(data.NumRows, data.NumCols, 0f);
        rowsText.text = string.Format(RowsTextString, data.NumRows);
    }

    public void OnColsChanged(float value)
    {
        data.NumCols = Mathf.RoundToInt(value);
        blocks.ClearBlocks();
        blocks.CreateBlocks(data.NumRows, data.NumCols, 0f);
        colsText.text = string.Format(ColsTextString, data.NumCols);
    }

    public void OnMinusReferencePressed()
    {
        startReference--;
        startReferenceLabel.text = startReference.ToString();
    }

    public void OnPlusReferencePressed()
    {
        startReference++;
        startReferenceLabel.text = startReference.ToString();
    }

    /// <summary>
    /// The step keeps the current startReference value, so later plus or minus presses do not
    /// change steps already created.
    /// </summary>
    public void OnCreateStepPressed()
    {
        var step = InstantiateExtensions.InstantiateAndPrepare<BreakOutStep>(content, breakOutStepPrefab);
        step.Initialize(startReference, RemoveStep);
        data.Steps.Add(startReference);

        steps.Add(step);
        
        UpdateNoteRange();
    }

    /// <summary>
    /// The widget's position selects the matching data entry; removing the second of steps [3, 5,
    /// 7] leaves [3, 7].
    /// </summary>
    public void RemoveStep(BreakOutStep step)
    {
        int index = steps.IndexOf(step);
        Destroy(steps[index].gameObject);
        data.Steps.RemoveAt(index);
        
        steps.RemoveAt(index);
        
        UpdateNoteRange();
    }

    public void OnRangeFromChanged(int value)
    {
        data.VoiceRangeFrom = (VocalRange)value;
        UpdateNoteRange();
    }

    /// <summary>
    /// Recomputes from the voice range and every step value; it runs after each change to either.
    /// </summary>
    private void UpdateNoteRange()
    {
        int start = 0, end = 0;
        noteRange.GetNoteRange(data.VoiceRangeFrom, data.Steps.ToArray(), ref start, ref end);
        noteRange.UpdateNoteRangeLabels();
    }
    
    public void OnSaveDataPressed()
    {
        var filename = filenameInput.text;
        // An empty name saves nothing and keeps the page open.
        if (!string.IsNullOrEmpty(filename))
        {
            var text = JsonConvert.SerializeObject(data);
            var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // For the name level1 this writes level1.json on the user's desktop, replacing any
            // file with that name, and then goes back.
            var filePath = path + "/" + filename + ".json";
            File.WriteAllText(filePath, text);

            OnBackPressed();
        }
    }
}

public class BreakOutStep : MonoBehaviour
{
    [SerializeField] private Text stepValueText = null;
    private int stepIndex;
    private int stepValue;
    private Action<BreakOutStep> callback;

    public int Step { get { return stepValue; } }

    public void Initialize(int value, Action<BreakOutStep> onRemove)
    {
        callback = onRemove;
        stepValue = value;
        stepValueText.text = stepValue.ToString();
    }
    
    /// <summary>
    /// Without a callback from Initialize the press does nothing; with one, the owner decides how
    /// this widget is removed.
    /// </summary>
    public void OnRemovePressed()
    {
        if (callback != null)
        {
            callback(this);
        }
    }
}
