/*
 * Turns the evaluator's spectrum into decibels. Initialize copies bin size, bin count and frame
 * hop into SpectrogramSpecifications and subscribes to VoiceEvaluationUpdated. Each update
 * rewrites the same MagnitudesdB array and then fires OnFrameReady. Release drops the
 * subscription.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UniRx;
using Zenject;
using Drasaren.WelEvaluator;

public class SpectrumAnalyzer {
  public UnityEvent OnFrameReady;
  WelEvaluator welEvaluator;

  readonly CompositeDisposable subscriptions = new CompositeDisposable();

  public SpectrogramSpecifications SpecParams { get; private set; }
  public float[] MagnitudesdB { get; private set; }

  public void Initialize(WelEvaluator welEvaluator) {
    this.welEvaluator = welEvaluator;
    
    SpecParams = new SpectrogramSpecifications
    (
      (float)welEvaluator.specBinSize, 
      welEvaluator.micSpec.Length,
      VoiceEvaluator.FrameHopSeconds
    );

    MagnitudesdB = new float[SpecParams.BinCount];

    // Clearing first keeps a repeated Initialize from stacking subscriptions.
    subscriptions.Clear();
    
    subscriptions.Add(welEvaluator.VoiceEvaluationUpdated.Subscribe(state =>  {
      for (int i = 0; i < MagnitudesdB.Length; i++) 
      {
        float magnitude = welEvaluator.micSpec[i];
        // Amplitude to dB is 20 * log10, so 0.01 gives -40. Zero is set to -200 because log10(0)
        // is negative infinity.
        magnitude = magnitude == 0 ? -200f : 20 * Mathf.Log10(magnitude);
        MagnitudesdB[i] = magnitude;
      }

      if (OnFrameReady != null) {
        OnFrameReady.Invoke();
      } 
    }));

    // Created only when unset, so listeners are added after Initialize returns.
    if (OnFrameReady == null) {
      OnFrameReady = new UnityEvent();
    }
  }

  public void Release() {
    subscriptions.Clear();
  }
}
