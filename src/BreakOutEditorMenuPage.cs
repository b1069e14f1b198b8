/*
 * Builds a level layout for the break-out game, keeping one BreakOutGameData per showing whose row
 * and column counts follow two sliders, with the block grid rebuilt on each change. Pressing
 * create adds a BreakOutStep row that holds the current start reference. The data's Steps list and
 * the steps list of UI rows are kept in the same order, so one index serves both on removal. Any
 * change to the steps or to the range start recalculates the note range labels. Saving writes the
 * data as JSON to a desktop file named from the input field, then goes back.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BreakOutEditorMenuPage : AnimatedMenuPage<BreakOutEditorMenuPage>
{
    #region DrasarenSerialized

    [SerializeField] RectTransform playArea;
    [SerializeField] BreakOutBlocks blocks;
    [SerializeField] BreakOutNoteRange noteRange;
    [SerializeField] Slider rowsSlider;
    [SerializeField] Slider colsSlider;
    [SerializeField] Text colsText;
    [SerializeField] Text rowsText;
    [SerializeField] ScrollRect scroll;
    [SerializeField] InputField filenameInput;
    [SerializeField] Text startReferenceLabel;
    [SerializeField] BreakOutStep breakOutStepPrefab;
    [SerializeField] RectTransform content;

    #endregion

    const string RowsTextString = "Rows: {0}";
    const string ColsTextString = "Columns: {0}";

    /// <summary>
    /// Value given to each new step. The plus and minus buttons move it by one with no bound, so it
    /// can go negative. It is not stored in data; only the copies added as steps are.
    /// </summary>
    int startReference = 0;
    BreakOutGameData data;
    /// <summary>
    /// UI rows parallel to data.Steps: entry i here displays data.Steps[i], so both lists must be
    /// added to and removed from together.
    /// </summary>
    List<BreakOutStep> steps;

    public static void Show()
    {
        MenuPage<BreakOutEditorMenuPage>.CreateInstance();
        MenuPage<BreakOutEditorMenuPage>.Instance.ShowInstance();
    }

    protected override void Awake()
    {
        base.Awake();
        steps = new List<BreakOutStep>();
    }

    /// <summary>
    /// Every showing starts from a new BreakOutGameData. Rows and columns are seeded from the sliders'
    /// current values.
    /// </summary>
    void ShowInstance()
    {
        Open();

        data = new BreakOutGameData();
        data.Steps = new List<int>();

        // Blocks and the note range are sized from the play area before any blocks are created.
        blocks.Initialize(playArea.rect);
        noteRange.Initialize(playArea.rect.height);

        data.NumCols = Mathf.RoundToInt(colsSlider.value);
        colsText.text = string.Format(ColsTextString, data.NumCols);

        data.NumRows = Mathf.RoundToInt(rowsSlider.value);
        rowsText.text = string.Format(RowsTextString, data.NumRows);

        blocks.CreateBlocks(data.NumRows, data.NumCols);

        // The full 0 to 127 span is set first, and then UpdateNoteRange applies the voice range
        // and the steps.
        noteRange.SetRangeManually(0, 127);
        data.VoiceRangeFrom = VocalRange.Low;
        UpdateNoteRange();
    }

    public void OnRowsChanged(float newValue)
    {
        data.NumRows = Mathf.RoundToInt(newValue);
        // Old blocks are cleared before a new NumRows by NumCols grid is made, so changing one
        // slider keeps the other dimension from data.
        blocks.ClearBlocks();
        blocks.CreateBlocks(data.NumRows, data.NumCols);
        
        rowsText.text = string.Format(RowsTextString, data.NumRows);
    }

    public void OnColsChanged(float newValue)
    {
        data.NumCols = Mathf.RoundToInt(newValue);
        blocks.ClearBlocks();
        blocks.CreateBlocks(data.NumRows, data.NumCols);
        
        colsText.text = string.Format(ColsTextString, data.NumCols);
    }

    public void OnMinusReferencePressed()
    {
        --startReference;
        startReferenceLabel.text = startReference.ToString();
    }

    public void OnPlusReferencePressed()
    {
        ++startReference;
        startReferenceLabel.text = startReference.ToString();
    }

    public void OnCreateStepPressed()
    {
        BreakOutStep step = InstantiateExtensions.InstantiateUGUI(content, breakOutStepPrefab, false);
        step.Initialize(startReference, RemoveStep);
        // The value goes into data.Steps and the row into steps at the same moment, keeping the
        // two lists index-aligned.
        data.Steps.Add(startReference);
        steps.Add(step);

        UpdateNoteRange();
    }

    public void RemoveStep(BreakOutStep stepToRemove)
    {
        // The row's index in steps is also its position in data.Steps, because both were appended
        // together. Removing by index rather than by value drops the right entry when steps
        // repeat, e.g. with steps 2, 5, 2, removing the last row removes index 2 only.
        int index = steps.IndexOf(stepToRemove);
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

    void UpdateNoteRange()
    {
        int baseNote = 0;
        int maxNote = 0;
        noteRange.GetNoteRange(data.VoiceRangeFrom, data.Steps.ToArray(), out baseNote, out maxNote);
        noteRange.UpdateNoteRangeLabels();
    }

    public void OnSaveDataPressed()
    {
        string fileName = filenameInput.text;
        // An empty name saves nothing and leaves the page open.
        if (fileName != null && fileName.Length > 0)
        {
            string json = JsonConvert.SerializeObject(data);
            string temporalDesktopPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // The file is named after the input text plus .json, e.g. level1 gives level1.json on
            // the desktop. An existing file of that name is overwritten.
            string finalPath = string.Format("{0}/{1}.json", temporalDesktopPath, fileName);
            System.IO.File.WriteAllText(finalPath, json);
            OnBackPressed();
        }
    }
}
