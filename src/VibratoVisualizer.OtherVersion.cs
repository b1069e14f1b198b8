/*
 * A menu page that displays the analyzer's live vibrato output. Injection requests microphone
 * recording and stores the evaluator. ShowInstance creates a fresh analyzer attached to that
 * evaluator and subscribes to its static events, and Close undoes both and releases the recording.
 * Frame results drive the sine wave and both labels, while activity updates fill the meter.
 */
using Drasaren.Microphone;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;
public class VibratoVisualizer : AnimatedMenuPage<VibratoVisualizer>
{
    public SineWave SineWave;
    public VoiceActivityMeter VoiceActivityMeter;

    public VibratoLabel VibratoDepth;
    public VibratoLabel VibratoFrequency;
    public Image SmoothingButton;

    System.IDisposable recordingHandle;
    VibratoAnalyzer vibratoAnalyzer;
    WelEvaluator wel;

    [Zenject.Inject]
    public void Initialize(MicSignalFeeder micSignalFeeder, WelEvaluator evaluator)
    {
        recordingHandle = micSignalFeeder.RequestRecording(); 
        wel = evaluator;
    }

    public static void Show()
    {
        // Does nothing if the page is already visible, which avoids a second instance with
        // duplicate subscriptions.
        if (MenuPage<VibratoVisualizer>.Visible.Value)
            return;

        MenuPage<VibratoVisualizer>.CreateInstance().ShowInstance();        
    }

    void ShowInstance()
    {
        vibratoAnalyzer = new VibratoAnalyzer();
        vibratoAnalyzer.Attach(wel);

        // These events are static, so Close must remove the handlers or they would keep pointing
        // at this page.
        VibratoAnalyzer.OnFrameReady += HandleOnFrameReady;
        VibratoAnalyzer.OnActivityUpdate += HandleOnActivityUpdate;
        // The button colour mirrors the smoothing state: green when on, grey when off.
        SmoothingButton.color = SineWave.SmoothingEnabled ? Colors.Green : Colors.Grey6;
        
        Open();
    }

    public static void Hide()
    {
        if (MenuPage<VibratoVisualizer>.Instance == null)
            return;

        MenuPage<VibratoVisualizer>.Instance.Close();
    }

	protected override void Close ()
	{
        recordingHandle.SafeDispose();

        VibratoAnalyzer.OnFrameReady -= HandleOnFrameReady;
        VibratoAnalyzer.OnActivityUpdate -= HandleOnActivityUpdate;
        vibratoAnalyzer.Detach();

        base.Close ();
	}

    void HandleOnActivityUpdate(float activityLevel)
    {
        VoiceActivityMeter.FillAmount = activityLevel;
    }

    void HandleOnFrameReady(float frequency, float amplitude, bool vibratoStarted)
    {
        SineWave.TargetAmplitude = amplitude;
        SineWave.TargetFrequency = frequency;
        // The labels receive raw values, and VibratoLabel blanks out 0 or anything above 40.
        VibratoFrequency.Value = frequency;
        VibratoDepth.Value = amplitude;
    }

    public void OnSmoothButtonPress()
    {
        SineWave.SmoothingEnabled = !SineWave.SmoothingEnabled;
        SmoothingButton.color = SineWave.SmoothingEnabled ? Colors.Green : Colors.Grey6;
    }
}
