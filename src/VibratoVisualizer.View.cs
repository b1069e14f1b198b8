/*
 * Vibrato debug page. Show creates the page with the evaluator bound for injection, which starts
 * microphone recording. Opening then creates a VibratoAnalyzer and subscribes to its static
 * events, which drive a sine wave, an activity meter and two labels. Close releases the recording
 * and detaches everything.
 */
using System;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Drasaren.Microphone;

public class VibratoVisualizer : AnimatedMenuPage<VibratoVisualizer>
{
    public SineWave SineWave;
    public VoiceActivityMeter VoiceActivityMeter;
    public VibratoLabel VibratoDepth;
    public VibratoLabel VibratoFrequency;
    public Image SmoothingButton;

    private IDisposable recordingHandle;
    private VibratoAnalyzer vibratoAnalyzer;
    private WelEvaluator wel;

    [Inject]
    public void Initialize(MicSignalFeeder micRouter, WelEvaluator evaluator)
    {
        // The recording handle is held until Close disposes it.
        recordingHandle = micRouter.RequestRecording();
        wel = evaluator;
    }

    #region View

    public static void Show(WelEvaluator evaluator)
    {
        VibratoVisualizer.CreateInstance(cc =>
        {
            cc.BindInstance(evaluator).AsSingle();
        });

        VibratoVisualizer.Instance.ShowInstance();
    }

    private void ShowInstance()
    {
        vibratoAnalyzer = new VibratoAnalyzer();

        vibratoAnalyzer.Initialize(wel);
        // These events are static, so the handlers must be removed in Close or they keep receiving
        // frames.
        VibratoAnalyzer.OnFrameReady += HandleOnFrameReady;

        VibratoAnalyzer.OnActivityUpdate += HandleOnActivityUpdate;

        SmoothingButton.color = this.SineWave.SmoothingEnabled ? Colors.Green : Colors.Grey6;

        this.Open();
    }

    public static void Hide()
    {
        if (VibratoVisualizer.Instance == null)
        {
            return;
        }

        VibratoVisualizer.Instance.Close();
    }

    protected override void Close()
    {
        Disposable.SafeDispose(ref recordingHandle);

        VibratoAnalyzer.OnFrameReady -= HandleOnFrameReady;
        VibratoAnalyzer.OnActivityUpdate -= HandleOnActivityUpdate;
        vibratoAnalyzer.Cleanup();

        base.Close();
    }

    private void HandleOnActivityUpdate(float activity)
    {
        VoiceActivityMeter.FillAmount = activity;
    }

    private void HandleOnFrameReady(float frequency, float depth, bool hasVibrato)
    {
        // Depth and frequency set both the sine wave targets and the labels; hasVibrato is not
        // used here.
        SineWave.TargetAmplitude = depth;
        SineWave.TargetFrequency = frequency;

        VibratoFrequency.Value = frequency;
        VibratoDepth.Value = depth;
    }

    #endregion View

    public void OnSmoothButtonPress()
    {
        // Toggles smoothing and recolours the button to match, green when enabled.
        this.SineWave.SmoothingEnabled = !this.SineWave.SmoothingEnabled;
        SmoothingButton.color = this.SineWave.SmoothingEnabled ? Colors.Green : Colors.Grey6;
    }
}
