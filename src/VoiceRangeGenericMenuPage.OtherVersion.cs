/*
 * Runs a generic voice-range calibration page. Show builds the page through CreateInstance, opens
 * it, then checks microphone permission: on success it starts the calibrator, and on error it
 * shows the mic-disabled panel. InitializeCalibrator saves the current IgnoreOctave setting and
 * forces exact-octave, untransposed evaluation. It then forwards every evaluator update to a
 * freshly created visualizer, which reports finished tasks and the final range back through
 * callbacks. Close and OnDestroy restore the saved setting, and DonePressed writes the range to
 * UserPrefs before closing.
 */
using System;
using Evaluation;
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class VoiceRangeGenericMenuPage<T> : SimpleMenuPage<T> where T : VoiceRangeGenericMenuPage<T>
{
    /// <summary>
    /// Passed to VoiceEvaluationState.BuildIndex each time calibration starts.
    /// </summary>
    private readonly float? PitchPointSelectionDelaySeconds;

    private const int TaskWhatIndex = 0;

    /// <summary>
    /// CalibrationCompleted fills {0} with the low note and {1} with the high note, each a note
    /// name followed by its octave number.
    /// </summary>
    protected const string resultText = "Nice! Your current vocal range is {0}-{1}!";
    [SerializeField]
    protected GameObject result;
    [SerializeField]
    protected Text resultLabel;
    [SerializeField]
    private Text[] taskText;
    [SerializeField]
    private Image[] taskImage;
    [SerializeField]
    private Sprite notCheckedImage;
    [SerializeField]
    private Sprite checkedImage;
    [SerializeField]
    private RectTransform visualizerArea;
    [SerializeField]
    private VoiceRangeVisualizer voiceRangeVisualizerPrefab;
    [SerializeField]
    protected GameObject micDisabled;

    protected VoiceRangeVisualizer voiceRangeVisualizer;

    protected int minMidiValue;
    protected int maxMidiValue;

    /// <summary>
    /// Obtained at injection and disposed in OnDestroy.
    /// </summary>
    private IDisposable recordingHandle;

    /// <summary>
    /// Holds the evaluator subscription. It is cleared at each InitializeCalibrator call and in
    /// OnDestroy.
    /// </summary>
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    private WelEvaluator wel;
    private Action<bool> callback;

    private MicrophoneAccess microphoneAccess;
    private bool previousIgnoreOctave;
    /// <summary>
    /// Set the first time the setting is captured, so a repeat InitializeCalibrator does not
    /// overwrite the saved value with the false it forced earlier.
    /// </summary>
    private bool ignoreOctaveOverridden;

    /// <summary>
    /// Passed by ref with every update, so the visualizer can change it. ResetPressed sets it back
    /// to true.
    /// </summary>
    private bool firstCalibration = true;

    /// <summary>
    /// Index of the task row that is currently bold; TaskCompleted advances it.
    /// </summary>
    protected int taskIndex = 0;
    /// <summary>
    /// Forwarded with every update; this class only reads it.
    /// </summary>
    protected bool ignoreInput = false;

    [Inject]
    public void Initialize(MicSignalFeeder microphoneSignalFeeder, WelEvaluator welEvaluator, MicrophoneAccess microphoneAccess)
    {
        // Recording is requested before microphone permission is checked.
        recordingHandle = microphoneSignalFeeder.RequestRecording();
        wel = welEvaluator;
        this.microphoneAccess = microphoneAccess;
    }

    public static void Show(WelEvaluator wel, Action<bool> onClose = null)
    {
        T instance = CreateInstance(Container =>
        {
            // Binds the given evaluator so that Initialize receives it as welEvaluator.
            Container.BindInstance(wel).AsSingle();
        });
        instance.ShowInstance(onClose);

        instance.microphoneAccess.VerifyMicrophonePermission(true)
            .Subscribe(_ => instance.InitializeCalibrator(), _ => instance.RequestMicrophonePermission());
    }

    protected void ShowInstance(Action<bool> onClose)
    {
        callback = onClose;
        Open();
        // Unpauses evaluation so that VoiceEvaluationUpdated emits while the page is open.
        wel.PauseEvaluation = false;
    }

    public void InitializeCalibrator()
    {
        micDisabled.SetActive(false);
        if (!ignoreOctaveOverridden)
        {
            previousIgnoreOctave = VoiceEvaluator.IgnoreOctave;
            ignoreOctaveOverridden = true;
        }
        VoiceEvaluationState.BuildIndex(PitchPointSelectionDelaySeconds);
        VoiceEvaluator.PitchCurveTranspositionSemitones = 0;
        VoiceEvaluator.IgnoreOctave = false;

        // Clearing disposes any earlier subscription, so a repeated call does not forward each
        // update twice.
        subscriptions.Clear();
        subscriptions.Add(wel.VoiceEvaluationUpdated.Subscribe(HandleVoiceEvaluationUpdate));

        voiceRangeVisualizer = visualizerArea.InstantiateAndPrepare(voiceRangeVisualizerPrefab, false);
        // CalibrationCompleted is handed over as the callback for the final lowest and highest
        // MIDI values.
        voiceRangeVisualizer.ResetUI(CalibrationCompleted);
        voiceRangeVisualizer.RegisterTaskCallback(TaskCompleted);
    }

    public void RequestMicrophonePermission() {
        micDisabled.SetActive(true);
    }

    protected override void Close()
    {
        if (ignoreOctaveOverridden)
        {
            VoiceEvaluator.IgnoreOctave = previousIgnoreOctave;
        }
        base.Close();
        if (callback != null)
        {
            // Reports whether a calibration has ever been saved, which is true after DonePressed.
            callback(UserPrefs.IsFirstVoiceCalibrationDone.Value);
            // Cleared so the callback runs at most once.
            callback = null;
        }
    }

    protected override void OnDestroy()
    {
        // OnDestroy also restores the setting, for pages destroyed without Close. If
        // InitializeCalibrator never ran, the setting is left untouched.
        if (ignoreOctaveOverridden)
        {
            VoiceEvaluator.IgnoreOctave = previousIgnoreOctave;
        }
        recordingHandle.SafeDispose();
        subscriptions.Clear();
        base.OnDestroy();
    }

    public void DonePressed()
    {
        // Saving first lets Close pass true to the callback.
        SaveCurrentRange();
        Close();
    }
    
    public virtual void ResetPressed()
    {
        if (result != null)
        {
            result.SetActive(false);
        }

        taskIndex = 0;
        voiceRangeVisualizer.ResetMeter();
        voiceRangeVisualizer.ResetUI(CalibrationCompleted);
        firstCalibration = true;

        // Uses the shorter array so that a length mismatch cannot index past either one.
        int arrayLength = Mathf.Min(taskImage.Length, taskText.Length);
        for (int i = 0; i < arrayLength; i++)
        {
            taskText[i].fontStyle = FontStyle.Normal;
            taskImage[i].sprite = notCheckedImage;
            taskImage[i].color = VoiceRangeLimit.DisabledColor;
        }

        if (arrayLength > 0)
        {
            taskText[0].fontStyle = FontStyle.Bold;
        }
    }

    public virtual void AudioSetupPressed()
    {
        SimpleMenuPageBase<AudioSetupMenuPage>.Show();
    }

    protected virtual void CalibrationCompleted(int lowestMidi, int highestMidi)
    {
        // Stored for SaveCurrentRange. The label is filled only when a result object is assigned.
        minMidiValue = lowestMidi;
        maxMidiValue = highestMidi;

        int octave = MidiUtilities.GetMidiNoteOctave(highestMidi);
        string high = NoteNames.MidiNoteToCommonNoteName(highestMidi) + octave;
        octave = MidiUtilities.GetMidiNoteOctave(lowestMidi);
        string low = NoteNames.MidiNoteToCommonNoteName(lowestMidi) + octave;

        if (result != null)
        {
            resultLabel.text = string.Format(resultText, low, high);
            result.SetActive(true);
        }
    }

    protected virtual void TaskCompleted()
    {
        // Example with 3 rows and taskIndex 2: row 2 is checked, taskIndex becomes 3, and no row
        // is bolded. Later calls change nothing.
        int arrayLength = Mathf.Min(taskImage.Length, taskText.Length);
        if (taskIndex < arrayLength)
        {
            taskImage[taskIndex].sprite = checkedImage;
            taskImage[taskIndex].color = Color.white;
            taskText[taskIndex].fontStyle = FontStyle.Normal;
            taskIndex++;
        }

        if (taskIndex < arrayLength)
        {
            taskText[taskIndex].fontStyle = FontStyle.Bold;
        }
    }

    private void HandleVoiceEvaluationUpdate(VoiceEvaluationState state)
    {
        // firstCalibration goes by ref, so the visualizer's change persists here.
        voiceRangeVisualizer.HandleVoiceEvaluationUpdate(state, ref firstCalibration, ignoreInput);
    }

    protected void SaveCurrentRange()
    {
        // If CalibrationCompleted has not run, both values are still 0 and 0 is saved.
        UserPrefs.VoiceLowestMidi.Value = minMidiValue;
        UserPrefs.VoiceHighestMidi.Value = maxMidiValue;
        UserPrefs.IsFirstVoiceCalibrationDone.Value = true;
    }
}
