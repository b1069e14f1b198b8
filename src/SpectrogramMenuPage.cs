/*
 * Menu page that shows a live spectrum line and a scrolling spectrogram of microphone input.
 * Injection stores the evaluator and opens a recording handle. Show creates the page with the
 * evaluator bound, opens it, and builds a SpectrumAnalyzer whose frame event pushes dB magnitudes
 * into both visualizers. The spectrogram also advances one column every Update, whether or not a
 * new frame arrived. Close releases the recording and the analyzer before the base close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Drasaren.Microphone;
using UniRx;
using Zenject;
using DSP;
using Drasaren.WelEvaluator;

public class SpectrogramMenuPage : AnimatedMenuPage<SpectrogramMenuPage> {
  #region Consts + Statics

  const bool VisualizeSpectrogram = true;
  const bool VisualizeSpectrum = true;

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region Unity Editor

  [SerializeField]
  private SpectrumVisualizer spectrumVisualizer;

  [SerializeField]
  private SpectrogramVisualizer spectrogramVisualizer;

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region Members

  private IDisposable recordingHandle;
    
  private SpectrumAnalyzer spectrumAnalyzer;
  private WelEvaluator wel; 

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region Initialize

  [Inject]
  public void Initialize(MicSignalFeeder micSignalFeeder, WelEvaluator welEvaluator) {
    wel = welEvaluator;
    recordingHandle = micSignalFeeder.RequestRecording();
  }

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region Updates

  protected override void Update() {
    base.Update();
    spectrogramVisualizer.UpdateUI();
  }

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region VoiceEvaluationMenuPage Interface

  public static void Show(WelEvaluator welEvaluator) {
    // The evaluator is bound into the page's container so the injected Initialize can receive it.
    MenuPage<SpectrogramMenuPage>.CreateInstance(container => {
      container.BindInstance(welEvaluator).AsSingle();
    });

    Instance.ShowInstance();
  }

  private void ShowInstance() {
    Open();
    spectrumAnalyzer = new SpectrumAnalyzer();

    spectrumAnalyzer.Initialize(wel);   
    // The spectrogram keeps five seconds of history across its width.
    spectrogramVisualizer.Initialize(spectrumAnalyzer.SpecParams, TimeSpan.FromSeconds(5));
    spectrumVisualizer.Initialize(spectrumAnalyzer.SpecParams);

    spectrumAnalyzer.OnFrameReady.AddListener(HandleOnFrameReady);
  }

  public static void Hide() {
    if (MenuPage<SpectrogramMenuPage>.Instance == null) {
      return;
    }

    MenuPage<SpectrogramMenuPage>.Instance.Close();
  }

  /// <summary>
  /// Relies on ShowInstance having created spectrumAnalyzer. The listener is removed and the
  /// subscriptions cleared before the base close, so no frame reaches the visualizers afterward.
  /// </summary>
  protected override void Close() {
    Disposable.SafeDispose(ref recordingHandle);
    spectrumAnalyzer.OnFrameReady.RemoveListener(HandleOnFrameReady);
    spectrumAnalyzer.Release();
    base.Close();
  }

  #endregion
  // ────────────────────────────────────────────────────────────────
  #region Internals

  private void HandleOnFrameReady() {
    spectrumVisualizer.UpdateSpectrum(spectrumAnalyzer.MagnitudesdB);
    spectrogramVisualizer.UpdateMagnitudes(spectrumAnalyzer.MagnitudesdB);
  }

  #endregion
}
