/*
 * Connects a spectrum analyzer to a spectrogram display: Initialize builds the analyzer from the
 * evaluator, sizes the visualizer from the analyzer's parameters and the latency, and then
 * subscribes so that each ready frame pushes the analyzer's dB magnitudes to the visualizer.
 */
using System;
using Drasaren.WelEvaluator;
using UnityEngine;
using UnityEngine.UI;

public class InteractiveVideoSpectrogram : MonoBehaviour
{
    public CanvasGroup MainCanvasGroup;
    public GameObject MicrophoneIndicator;
    public Image MicrophoneIconImage;
    public Text MicrophoneTimerLabel;

	[SerializeField] private SpectrogramVisualizer spectrogramVisualizer = null;

    private WelSpectrumAnalyzer spectrumAnalyzer;

	public void Initialize(WelEvaluator welEvaluator, TimeSpan omrLatency)
	{
        spectrumAnalyzer = new WelSpectrumAnalyzer();

        spectrumAnalyzer.Initialize(welEvaluator);
        spectrogramVisualizer.Initialize(spectrumAnalyzer.SpecParams, omrLatency);
		// Subscribing comes after the visualizer is initialized, so the first forwarded frame
		// reaches a visualizer that is already set up.
		spectrumAnalyzer.OnFrameReady.AddListener(HandleOnFrameReady);
	}

    /// <summary>
    /// Call this only after Initialize, because spectrumAnalyzer is created there.
    /// </summary>
    public void DeInitialize()
    {
        spectrumAnalyzer.OnFrameReady.RemoveListener(HandleOnFrameReady);
        spectrumAnalyzer.DeInitialize();
    }

	void HandleOnFrameReady()
	{
		spectrogramVisualizer.UpdateMagnitudes (spectrumAnalyzer.MagnitudesdB);
	}

    public void UpdateUI()
    {
        spectrogramVisualizer.UpdateUI();
    }
}
