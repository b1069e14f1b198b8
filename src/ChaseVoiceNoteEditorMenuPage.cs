/*
 * Builds a workout exercise in memory from editor popups and saves it as JSON. Section and message
 * rows, created through popup callbacks, each append one step to exerciseData.Steps, and note rows
 * append MIDI values to the current section's step. Two dictionaries link each row component back
 * to its data so the remove callbacks can delete the matching entry. ShowInstance must run before
 * any button handler, since it creates the step list and both maps.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

/// <summary>
/// Editor page that builds an TrainingPianoRollRangeComputer step by step; each section or message row maps to one
/// TrainingPianoRollStepVisualization, and each note row to one TrainingPianoRollMidiValue, so removal can find the data.
/// </summary>
public class ChaseVoiceNoteEditorMenuPage : AnimatedMenuPage<ChaseVoiceNoteEditorMenuPage>
{
    [SerializeField]
    private RectTransform playArea;
    [SerializeField]
    private InputField filenameInput;
    [SerializeField]
    private RectTransform buttonsArea;
    [SerializeField]
    private ChaseEditorNote editorNotePrefab;
    [SerializeField]
    private ChaseSectionEditor chaseSectionPrefab;

    /// <summary>
    /// Root object that is serialized on save; its Steps list keeps rows in the order they were
    /// created.
    /// </summary>
    private TrainingPianoRollRangeComputer exerciseData;
    private TrainingPianoRollMidiValue currentMidiInfo;
    private List<TrainingPianoRollMidiValue> midiInfo;


    private List<Button> buttonsCreated;

    /// <summary>
    /// True only while the latest row is a section that still exists; note presses are ignored
    /// otherwise.
    /// </summary>
    private bool insideSection;
    private ChaseSectionEditor currentSection;
    private TrainingPianoRollStepVisualization currentStep;
    /// <summary>
    /// Row-to-data lookups used by the remove callbacks, keyed by the component instance and filled
    /// when rows are created.
    /// </summary>
    private Dictionary<ChaseSectionEditor, TrainingPianoRollStepVisualization> sectionMap;
    private Dictionary<ChaseEditorNote, TrainingPianoRollMidiValue> notesMap;

    private const string SectionTitleText = "Section Title"; 
    private const string MessageTitleText = "Message"; 
    private const string HarmonyText = "Harmony"; 

    public static void Show()
    {
        ChaseVoiceNoteEditorMenuPage e = CreateInstance();
        e.ShowInstance();
    }

    void ShowInstance()
    {
        exerciseData = new TrainingPianoRollRangeComputer();
        exerciseData.Steps = new List<TrainingPianoRollStepVisualization>();
        sectionMap = new Dictionary<ChaseSectionEditor, TrainingPianoRollStepVisualization>();
        notesMap = new Dictionary<ChaseEditorNote, TrainingPianoRollMidiValue>();

        Open();
    }

    public void OnCreateNotePressed()
    {
        if (!insideSection)
        {
            return;
        }

        // The popup reports back through AddNote; the flag tells it whether the current section
        // was created with the harmony switch on.
        VideoEditorChaseNotePopupMenuPage.Show(currentMidiInfo, currentStep.Type == WorkoutStepType.PlayRootAndWaitHarmony, AddNote);
    }

    public void AddNote(string text, TrainingPianoRollMidiValue midiInfo)
    {
        // A cancelled popup (null value), or a section removed while the popup was open, discards
        // the result and clears the pending value.
        if (midiInfo == null || !insideSection || currentStep == null)
        {
            currentMidiInfo = null;
            return;
        }

        /// Add prefab to scene map
        ChaseEditorNote newNote = currentSection.RectTransform.InstantiateAndPrepare(editorNotePrefab, false);
        newNote.Initialize(text, currentSection, this.RemoveNote);
        // The value goes both into the step's list, which is what gets saved, and into notesMap,
        // so RemoveNote can later find this exact entry.
        currentStep.MidiInfo.Add(midiInfo);
        notesMap.Add(newNote, midiInfo);
        currentMidiInfo = null;
    }

    public void OnCreateSectionPressed()
    {
        // The switch is labelled Harmony, and its value picks the step type in CreateSection.
        TextPopupMenuPage.Show(SectionTitleText, true, HarmonyText, CreateSection);
    }

    public void OnTestExercisePressed()
    { 
        if (exerciseData.Steps.Count > 0)
        {
            ChaseVoiceNoteMenuPage.ShowStandalone(exerciseData, true);
        }
    }

    private void CreateSection(string title, bool harmony)
    {
        // Section rows are parented under buttonsArea, while their notes go under the section's
        // own RectTransform in AddNote.
        ChaseSectionEditor newSection = buttonsArea.InstantiateAndPrepare(chaseSectionPrefab, false);
        newSection.Initialize(title, RemoveSection, true);
        currentStep = new TrainingPianoRollStepVisualization();
        currentStep.Type = harmony ? WorkoutStepType.PlayRootAndWaitHarmony : WorkoutStepType.PlayAndWaitForMidi;
        currentStep.SectionTitle = title;
        currentStep.MidiInfo = new List<TrainingPianoRollMidiValue>();
        // Later notes go into this step until another section or a message is created or this
        // section is removed.
        exerciseData.Steps.Add(currentStep);
        sectionMap.Add(newSection, currentStep);
        insideSection = true;
        currentSection = newSection;
    }

    public void OnCreateMessagePressed()
    {
        TextPopupMenuPage.Show(MessageTitleText, false, string.Empty, CreateMessage);
    }

    private void CreateMessage(string title, bool harmony)
    {
        ChaseSectionEditor newSection = buttonsArea.InstantiateAndPrepare(chaseSectionPrefab, false);
        newSection.Initialize(title, RemoveMessage, false);
        currentStep = new TrainingPianoRollStepVisualization();
        currentStep.Type = WorkoutStepType.InfoMessage;
        currentStep.MessageInfo = new List<TrainingPianoRollMessage>();
        exerciseData.Steps.Add(currentStep);
        sectionMap.Add(newSection, currentStep);
        // Closing the section means note presses are ignored until a new section is created.
        insideSection = false;
        currentSection = null;
        TrainingPianoRollMessage newMessage = new TrainingPianoRollMessage();
        newMessage.Text = title;
        currentStep.MessageInfo.Add(newMessage);
    }

    public void RemoveNote(ChaseSectionEditor section, ChaseEditorNote note)
    {
        if (this.sectionMap.ContainsKey(section) && this.notesMap.ContainsKey(note))
        {
            TrainingPianoRollStepVisualization stepData = this.sectionMap[section];
            TrainingPianoRollMidiValue midiInfoData = this.notesMap[note];
            // List.Remove takes out the first entry equal to the note's value; the note object is
            // destroyed even if either lookup fails.
            stepData.MidiInfo.Remove(midiInfoData);
        }

        Destroy(note.gameObject);
    }

    public void RemoveSection(ChaseSectionEditor section)
    {
        // Removing the active section clears the edit state so later notes cannot target a step
        // that is no longer in the exercise.
        if (section == currentSection)
        {
            insideSection = false;
            currentSection = null;
            currentStep = null;
        }

        if (this.sectionMap.ContainsKey(section))
        {
            TrainingPianoRollStepVisualization stepData = this.sectionMap[section];
            this.exerciseData.Steps.Remove(stepData);
        }

        Destroy(section.gameObject);
    }

    public void RemoveMessage(ChaseSectionEditor section)
    {
        if (this.sectionMap.ContainsKey(section))
        {
            TrainingPianoRollStepVisualization stepData = this.sectionMap[section];
            this.exerciseData.Steps.Remove(stepData);
        }

        Destroy(section.gameObject);
    }

    public void OnSaveDataPressed()
    {
        string filename = this.filenameInput.text;
        // With an empty name nothing is written and the page stays open.
        if (filename != null && filename.Length > 0)
        {
            string content = Newtonsoft.Json.JsonConvert.SerializeObject(this.exerciseData);
            string songsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // For example, the name warmup gives warmup.json directly in the user's desktop
            // folder, and an existing file with that name is overwritten.
            string filePath = string.Format("{0}/{1}.json", songsPath, filename);
            File.WriteAllText(filePath, content);
            OnBackPressed();
        }
    }
}
