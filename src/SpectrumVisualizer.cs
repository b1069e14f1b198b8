/*
 * Plots one spectrum frame as a LineRenderer line: one point per bin, spread across the rect
 * width, with the raw dB value as height.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class SpectrumVisualizer : MonoBehaviour {
  #region Unity Editor
  [SerializeField]
  private LineRenderer spectrum;
  #endregion
  //────────────────────────────────────────────────────────────────
  #region Members
  int lengthOfLineRenderer = 0;
  float screenWidthCoeff;
  #endregion
  //────────────────────────────────────────────────────────────────
  #region Initialize
  public void Initialize(SpectrogramSpecifications specifications)
  {
    lengthOfLineRenderer = specifications.BinCount;
    spectrum.startColor = Color.yellow;
    spectrum.endColor = Color.red;
    spectrum.startWidth = spectrum.endWidth = 0.03f;
    spectrum.positionCount = lengthOfLineRenderer;
  }

  /// <summary>
  /// The width coefficient uses lengthOfLineRenderer at enable time, so it reflects BinCount only
  /// if Initialize ran before this.
  /// </summary>
  private void OnEnable() {
    float rectWidth = GetComponent<RectTransform>().rect.width;
    screenWidthCoeff = rectWidth / lengthOfLineRenderer;
  }
  #endregion
  //────────────────────────────────────────────────────────────────
  #region Updates
  public void UpdateSpectrum(float[] magnitudes) {
    // Heights are raw dB, so -40 dB plots 40 units below the origin. The array must not be longer
    // than positionCount.
    for (int i = 0; i < magnitudes.Length; i++) {
      float xPosition = i * screenWidthCoeff;
      float yPosition = magnitudes[i];
      Vector3 position = new Vector3(xPosition, yPosition, 0);
      spectrum.SetPosition(i, position);
    }
  }  

  #endregion
  //────────────────────────────────────────────────────────────────
}
