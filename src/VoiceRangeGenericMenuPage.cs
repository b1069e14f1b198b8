/*
 * Drives the vocal-range calibration page. Microphone evaluations flow through
 * HandleVoiceEvaluationUpdate into a VoiceRangeCalibrator and a VoiceRangeVisualizer. The
 * visualizer reports the finished range back through CalibrationCompleted and each task step
 * through TaskCompleted. Show creates the page through the dependency container and opens it, in
 * demo mode if the device check fails. Open rebuilds the calibrator, the subscription and the
 * visualizer each time. OnDestroy frees the recording, clears the subscription and reports once to
 * the caller whether a calibration has been done.
 */
using System;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Menu page that helps the user with setting their vocal range.
/// </summary>
public class VoiceRangeGenericMenuPage<T> : SimpleMenuPage<T> where T : VoiceRangeGenericMenuPage<T>
{
    private readonly CompositeDisposable subscriptions = new CompositeDisposable();

    /// <summary>
    /// The recording handle requested here lives until OnDestroy disposes it.
    /// </summary>
    [Inject]
    public void Initialize(Drasaren.Microphone.MicSignalFeeder micFeeder, Drasaren.WelEvaluator.WelEvaluator wel)
    {
        this.recordingHandle = micFeeder.RequestRecording();
        this.wel             = wel;
    }

    public static void Show(Drasaren.WelEvaluator.WelEvaluator wel, System.Action<bool> callback = null)
    {
        // Binding wel into the container supplies the evaluator that Initialize receives.
        MenuPage<T>.CreateInstance(container =>
            container.BindInstance(wel).AsSingle());
        
        RangeRequirementChecker.GetDeviceRangeRequirementResult(true).Subscribe(
            _ => MenuPage<T>.Instance.ShowInstance(callback),
            _ => MenuPage<T>.Instance.ShowInstance( callback, true ) );
    }

    protected void ShowInstance(System.Action<bool> callback, bool demo = false)
    {
        this.callback = callback;
        Open();
        if (demo)
        {
            micDisabled.SetActive(true);
        }
    }

    protected override void Open()
    {
        base.Open();

        Drasaren.WelEvaluator.VoiceEvaluationState.BuildIndex( PitchPointSelectionDelaySeconds );
        calibrator = new VoiceRangeCalibrator();
        Drasaren.WelEvaluator.VoiceEvaluator.PitchCurveTranspositionSemitones = 0;

        // Clearing first keeps a reopened page from holding two subscriptions.
        subscriptions.Clear();
        subscriptions.Add(
            wel
                .VoiceEvaluationUpdated
                .Subscribe(HandleVoiceEvaluationUpdate));

        voiceRangeVisualizer = InstantiateExtensions.InstantiateUGUI<VoiceRangeVisualizer>(
            visualizerArea,
            voiceRangeVisualizerPrefab,
            worldPositionStays: false);
        voiceRangeVisualizer.ResetUI(CalibrationCompleted);
        voiceRangeVisualizer.RegisterTaskCallback(TaskCompleted);
    }

    protected override void Close()
    {
        base.Close();
    }  

    protected override void OnDestroy()
    {
        Disposable.SafeDispose(ref this.recordingHandle);

        subscriptions.Clear();

        // The callback is nulled after use, so it fires at most once.
        if (this.callback != null)
        {
            this.callback(PrivarenSettings.IsFirstVoiceCalibrationDone);
            this.callback = null;
        }

        base.OnDestroy();
    }

    public void DonePressed()
    {
        if (! calibrator.Initialized)
            return;

        GenericChoicePopup.Show(
            "Save",
            "Would you like to save this voice range?\nYou can change it later.",
            new string[] { "Sure!", "Not yet..." },
            choice =>
            {
                if (choice == 0)
                {
                    SaveCurrentRange(minMidiValue, maxMidiValue);
                    // SaveCurrentRange has already reported true, so clearing the callback stops
                    // OnDestroy from reporting a second time. The saved values are the ones last
                    // passed to CalibrationCompleted.
                    this.callback = null;
                    OnBackPressed();
                }
            },
            false);
    }
   
    public virtual void ResetPressed()
    {
        if (result != null)
            result.SetActive(false);

        taskIndex = 0;
        calibrator.Reset();

        voiceRangeVisualizer.ResetMeter();
        voiceRangeVisualizer.ResetUI(CalibrationCompleted);
        firstCalibration = true;

        // Only as many rows as both arrays hold are touched. After the reset, the first row is
        // bold again.
        var taskCount = Mathf.Min(taskImage.Length, taskText.Length);
        for (int i = 0; i < taskCount; ++i)
        {
            taskText[i].fontStyle = FontStyle.Normal;
            taskImage[i].sprite = notCheckedImage;

            taskImage[i].color = VoiceRangeLimit.DisabledColor;
        }

        if (taskCount > 0)
        {
            taskText[TaskWhatIndex].fontStyle = FontStyle.Bold;
        }
    }

    public void AudioSetupPressed()
    {
        SimpleMenuPage<AudioSetupMenuPage>.Show();
    }

    public virtual void CalibrationCompleted(int minMidiValue, int maxMidiValue)
    {
        this.minMidiValue = minMidiValue;
        this.maxMidiValue = maxMidiValue;

        // Each bound is formatted as a note name followed by its octave number, and the two fill
        // ResultText as low-high.
        int maxOctave = MidiUtilities.GetMidiNoteOctave(maxMidiValue);
        string highNoteName = NoteNames.MidiNoteToCommonNoteName(maxMidiValue) + maxOctave;
        int minOctave = MidiUtilities.GetMidiNoteOctave(minMidiValue);
        string lowNoteName = NoteNames.MidiNoteToCommonNoteName(minMidiValue) + minOctave;

        if (result != null)
        {
            resultLabel.text = string.Format(ResultText, lowNoteName, highNoteName);
            result.SetActive(true);
        }
    }

    public virtual void TaskCompleted()
    {
        var taskCount = Mathf.Min(taskImage.Length, taskText.Length);
        // Marks the current row checked and bolds the next one. Calls made after the last row
        // change nothing.
        if (taskIndex < taskCount)
        {
            taskImage[taskIndex].sprite = checkedImage;
            taskImage[taskIndex].color = Color.white;
            taskText[taskIndex].fontStyle = FontStyle.Normal;
            ++taskIndex;
        }

        if (taskIndex < taskCount)
        {
            taskText[taskIndex].fontStyle = FontStyle.Bold;
        }
    }

    private void HandleVoiceEvaluationUpdate(Drasaren.WelEvaluator.VoiceEvaluationState voiceEvaluation)
    {
        if (voiceEvaluation.IsInvalid())
            return;

        float midiValue = voiceEvaluation.AccurateMidiValue;
        float activityLevel = voiceEvaluation.ActivityLevel;
        float saliceLevel = voiceEvaluation.SalienceLevel;

        int roundedMidiValue = Mathf.RoundToInt(midiValue);

        // Samples are fed to the calibrator even before listening starts. Those earlier ones are
        // discarded when listening begins, because the calibrator is reset at that point.
        bool rangeUpdated = calibrator.AddPitchValue(
            roundedMidiValue,
            saliceLevel,
            activityLevel);

        int octave = MidiUtilities.GetMidiNoteOctave(roundedMidiValue);
        string noteName = NoteNames.MidiNoteToCommonNoteName(roundedMidiValue) + octave;

        // The starting range point is set only once per reset, on the first accepted range update
        // after listening begins.
        if (rangeUpdated && listeningActive && firstCalibration)
        {
            firstCalibration = false;
            voiceRangeVisualizer.StartingRangePoint(roundedMidiValue, roundedMidiValue);
        }
    
        if (activityLevel > AcceptedActivityLevel && listeningActive)
        {
            voiceRangeVisualizer.UpdateValue(midiValue, noteName, activityLevel);
        }
        else
        {
            voiceRangeVisualizer.ResetIndicator(noteName);
        }

        // Listening starts at the first sample that passes both the activity and salience checks,
        // and it is not turned off again on this page.
        if (activityLevel > AcceptedActivityLevel && saliceLevel > PitchPointSelectionDelaySeconds && !listeningActive)
        {
            calibrator.Reset();
            listeningActive = true;
        }
    }

    private void SaveCurrentRange(int lowestMidiValue, int highestMidiValue)
    {
        // The range is written to the settings, and the caller is told true right away.
        PrivarenSettings.VoiceLowestMidiValue = lowestMidiValue;
        PrivarenSettings.VoiceHighestMidiValue = highestMidiValue;
        PrivarenSettings.IsFirstVoiceCalibrationDone = true;

        if (this.callback != null)
            this.callback(true);
    }
    
    private const float PitchPointSelectionDelaySeconds = 0.25f;
    private const string ResultText = "Nice! Your current vocal range is {0}-{1}!";
    private const int TaskWhatIndex = 0;
    private const float AcceptedActivityLevel = 0.7f;

    [SerializeField]
    private GameObject result = null;

    [SerializeField]
    private Text resultLabel = null;

    [SerializeField]
    private Text[] taskText = null;

    [SerializeField]
    private Image[] taskImage = null;

    [SerializeField]
    private Sprite notCheckedImage = null;

    [SerializeField]
    private Sprite checkedImage = null;

    [SerializeField]
    private RectTransform visualizerArea;

    [SerializeField]
    private VoiceRangeVisualizer voiceRangeVisualizerPrefab = null;

    [SerializeField]
    protected GameObject micDisabled;

    protected VoiceRangeVisualizer voiceRangeVisualizer;

    protected int minMidiValue;
    protected int maxMidiValue;
    private IDisposable recordingHandle;
    private VoiceRangeCalibrator calibrator;
    private Drasaren.WelEvaluator.WelEvaluator wel;
    private bool listeningActive;
    private int taskIndex;
    protected System.Action<bool> callback;
    private bool firstCalibration = true;
}
