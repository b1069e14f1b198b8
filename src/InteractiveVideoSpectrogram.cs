/*
 * Shows a live spectrogram. Initialize builds a spectrum analyzer from the evaluator, sets up the
 * visualizer with the analyzer's parameters and the hop size, and then forwards each ready frame's
 * decibel magnitudes to the visualizer. DeInitialize unsubscribes and releases the analyzer, while
 * UpdateUI redraws when the caller asks.
 */
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoSpectrogram : MonoBehaviour
{
    public CanvasGroup MainCanvasGroup;

    public GameObject MicrophoneIndicator;
    public Image MicrophoneIconImage;
    public Text MicrophoneTimerLabel;

    [SerializeField]
    private SpectrogramVisualizer spectrogramVisualizer;

    private SpectrumAnalyzer spectrumAnalyzer;

    public void Initialize(WelEvaluator Wel, float hopSize)
    {
        this.spectrumAnalyzer = new SpectrumAnalyzer();
        this.spectrumAnalyzer.Initialize(Wel);

        // The hop size is taken as seconds.
        this.spectrogramVisualizer.Initialize(this.spectrumAnalyzer.SpecParams, System.TimeSpan.FromSeconds(hopSize));

        this.spectrumAnalyzer.OnFrameReady.AddListener(HandleOnFrameReady);
    }

    public void DeInitialize()
    {
        this.spectrumAnalyzer.OnFrameReady.RemoveListener(HandleOnFrameReady);
        this.spectrumAnalyzer.Release();
    }

    private void HandleOnFrameReady()
    {
        this.spectrogramVisualizer.UpdateMagnitudes(this.spectrumAnalyzer.MagnitudesdB);
    }

    public void UpdateUI()
    {
        this.spectrogramVisualizer.UpdateUI();
    }
}
