/*
 * Draws an animated sine wave across a UI rect with a LineRenderer, recomputing all 200 points
 * every frame. The shown amplitude and frequency step toward their targets at fixed rates.
 * OnEnable derives the scaling from the RectTransform, so the line spans the rect width and the
 * maximum amplitude spans half its height.
 */
using UnityEngine;

public class SineWave : MonoBehaviour {
  #region Consts + Statics
  private const float Fs = 200;
  private const int LengthOfLineRenderer = 200;
  private const float MaxAmplitude = 12f;
  private const float FrequencyDifferenceUpdateThreshold = 0.2f;

  #endregion
  // ─────────────────────────────────────────────────────
  #region Members

  public LineRenderer Wave;

  public float TargetFrequency;
  public bool SmoothingEnabled = true;
  float targetAmplitude;

  float amplitude;
  float frequency;
  float screenWidthCoeff;
  float screenHeightCoeff;

  public float TargetAmplitude {
    private get { return targetAmplitude; }
    // Clamped to [0, 12], so any value drawn stays inside the rect.
    set { targetAmplitude = Mathf.Clamp(value, 0, MaxAmplitude); }
  }

  #endregion
  // ─────────────────────────────────────────────────────
  #region Initialization + Destruction
  
  void Start() {
    Wave.startColor = Color.yellow;
    Wave.endColor = Color.red;
    Wave.startWidth = 0.03f;
    Wave.endWidth = 0.03f;
    Wave.positionCount = LengthOfLineRenderer;
  }

  void OnEnable() {
    frequency = 2;

    float rectWidth = GetComponent<RectTransform>().rect.width;
    float rectHeight = GetComponent<RectTransform>().rect.height;

    screenWidthCoeff = rectWidth / Fs;
    // A 100-unit-tall rect gives 100 / 12 / 2 ≈ 4.17, so amplitude 12 reaches 50, half the height.
    screenHeightCoeff = rectHeight / MaxAmplitude / 2;
  }
  #endregion
  // ─────────────────────────────────────────────────────
  #region Updates

  void Update() {
    UpdateValue(ref amplitude, ref targetAmplitude, 6);
    UpdateValue(ref frequency, ref TargetFrequency, 3);
    UpdateWave();
  }

  /// <summary>
  /// Steps linearly by speed * smoothDeltaTime per frame: speed 6 at 60 fps steps 0.1. It stops
  /// within 0.2 of a nonzero target, but a zero target is never considered reached, so the value
  /// keeps stepping back and forth around 0.
  /// </summary>
  void UpdateValue(ref float value, ref float target, float speed = 1) {
    if (!SmoothingEnabled) {
      value = target;
      return;
    }
    else if (Mathf.Abs(value - target) < FrequencyDifferenceUpdateThreshold && target != 0) {
      return;
    }

    var direction = value > target ? -1 : 1;
    value += direction * speed * Time.smoothDeltaTime;
  }

  void UpdateWave() {
    for (int i = 0; i < LengthOfLineRenderer; i++) {
      float xPosition = i * screenWidthCoeff;
      // The point index is treated as a sample at 200 Hz over 200 points, so frequency counts
      // whole periods across the line: frequency 2 draws two periods.
      float yPosition = amplitude * screenHeightCoeff * Mathf.Sin(2 * Mathf.PI * frequency * i / Fs);
      Vector3 position = new Vector3(xPosition, yPosition, 0);
      Wave.SetPosition(i, position);
    }
  }

  #endregion
  //─────────────────────────────────────────────────────
  #region Interface

  public void SetVibrato(bool vibratoEnabled) {
  }
  #endregion
}
