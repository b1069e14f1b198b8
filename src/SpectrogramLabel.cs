/*
 * Shows one label on the spectrogram frequency axis by setting its text and moving its
 * RectTransform to the given local Y.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class SpectrogramLabel : MonoBehaviour {
  // ─────────────────────────────────────────────────────────────────────
  #region Unity Editor

  [SerializeField]
  private Text label;

  #endregion
  // ─────────────────────────────────────────────────────────────────────
  #region Public Interface

  public void SetFrequency(float frequency, float heightCoefficient)
  {
    // Shows kilohertz: 3000 Hz with coefficient 0.05 reads "3" at y 150.
    SetString((frequency / 1000).ToString());
    SetPosition(frequency * heightCoefficient);
  }

  public void SetUnitLabel(float position)
  {
    // Used in place of the topmost numeric label, at the position passed in.
    SetString("kHz");
    SetPosition(position);
  }

  #endregion
  // ─────────────────────────────────────────────────────────────────────
  #region Internals

  private void SetString(string text)
  {
    label.text = text;
  }

  private void SetPosition(float position)
  {
    UIRectTransformUtility.SetLocalPositionY(GetComponent<RectTransform>(), position);
  }

  #endregion
  // ─────────────────────────────────────────────────────────────────────
}
