/*
 * Draws a scrolling spectrogram into a texture shown by a RawImage, writing one column per
 * UpdateUI call and wrapping after textureWidth columns. A white column just ahead marks the write
 * position. UpdateMagnitudes stores the latest dB values and widens a running min/max range, and
 * UpdateUI maps each bin to an alpha through that range. Initialize must run first, since it sizes
 * the texture and builds the frequency labels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Drasaren.VectorToolsAPI;

public class SpectrogramVisualizer : MonoBehaviour {
  #region Unity Editor

  [SerializeField]
  private RectTransform rectTransform;

  [SerializeField]
  private SpectrogramLabel label;

  [SerializeField]
  private RectTransform labelRect;

  [SerializeField]
  private RawImage rawImage;

  [SerializeField]
  private float threshold = 0.3f;

  #endregion
  //─────────────────────────────────────────────────────────────────
  #region Members

  private SpectrogramSpecifications specParams;
  private Texture2D spectrogram;
  Color color = new Color(0.23f, 0.75f, 0);
  private List<SpectrogramLabel> labels;
  private int textureWidth;
  private int textureHeight;
  private int positionCounter;
  private float[] magnitudesdB;
  private float minMagdB;
  /// <summary>
  /// The extremes only ever widen. minMagdB starts at 0, so it records only values below 0.
  /// </summary>
  private float maxMagdB = -200;
  private float magRange;

  #endregion
  //─────────────────────────────────────────────────────────────────
  #region Initialize
  public void Initialize(SpectrogramSpecifications specifications, TimeSpan duration)
  {
    labels = new List<SpectrogramLabel>();
    specParams = specifications;
    var seconds = duration.ToSeconds();

    // Columns equal the frames expected in the duration at the frame time measured here: 5 s at
    // 0.02 s gives 250.
    textureWidth = (int)(seconds / Time.smoothDeltaTime);
    textureHeight = (int)rectTransform.rect.height;

    CreateTexture();
    CreateFrequencyAxis();
  }

  #endregion
  //─────────────────────────────────────────────────────────────────
  #region Internals

  private void CreateTexture() {
    // One texture row per bin. textureHeight is used only to place the labels.
    spectrogram = new Texture2D(textureWidth, specParams.BinCount, TextureFormat.ARGB32, false);
    Color[] colors = new Color[textureWidth * specParams.BinCount];

    colors.Fill(Color.black);  

    spectrogram.SetPixels(colors);
    spectrogram.Apply();
    rawImage.texture = spectrogram;
  }

  private void CreateFrequencyAxis() {
    float specRange = specParams.BinCount * specParams.BinSize;
    // One label per whole kHz: 100 bins of 43 Hz cover 4300 Hz, which gives 4 labels. The first
    // three read 1, 2 and 3 at their heights, and the last becomes "kHz" at the top.
    int labelCount = (int)(specRange / 1000);
    float heightCoef = textureHeight / specRange;

    for (int i = 1; i <= labelCount; i++) {
      float frequency = i == 0 ? 100 : i * 1000;

      var spectrogramLabel = labelRect.InstantiateAndPrepare(label);
      spectrogramLabel.gameObject.SetActive(true);

      if (i != labelCount) {
        spectrogramLabel.SetFrequency(frequency, heightCoef);
      } else
        spectrogramLabel.SetUnitLabel(textureHeight); 

      labels.Add(spectrogramLabel);  
    }
  }
  #endregion
  //─────────────────────────────────────────────────────────────────
  #region Update Methods
  public void UpdateUI() {   
    if (positionCounter == textureWidth) {
      positionCounter = 0;
    }

    for (int i = 0; i < specParams.BinCount; i++) {
      if(magnitudesdB != null) {
        // Normalises to [0, 1], then exp(1 - 1/r²) sharpens contrast: 1 stays 1, 0.8 becomes about
        // 0.57 and 0.5 becomes about 0.05. Values below threshold become transparent. Before any
        // magnitudes arrive, the shared color keeps whatever alpha it last had.
        var range = (magnitudesdB[i] - minMagdB) / (magRange);
        range = Mathf.Exp(1 - 1 / Mathf.Pow(range, 2));
        range = range < threshold ? 0 : range;
        color.a = range;
      }

      spectrogram.SetPixel(positionCounter, i, color);

      // The white cursor column is skipped when writing the last column.
      if (positionCounter + 1 < textureWidth) {
        spectrogram.SetPixel(positionCounter + 1, i, Color.white);
      }
    }

    spectrogram.Apply();
    rawImage.texture = spectrogram;
    positionCounter++;
  }

  public void UpdateMagnitudes(float[] magnitudes) {
    magnitudesdB = magnitudes;
    // The minimum and maximum only ever extend, so one loud frame keeps the range wide from then
    // on.
    minMagdB = VectorAPI.MinValue(magnitudes) < minMagdB ? VectorAPI.MinValue(magnitudes) : minMagdB;
    maxMagdB = VectorAPI.MaxValue(magnitudes) > maxMagdB ? VectorAPI.MaxValue(magnitudes) : maxMagdB;
    magRange = maxMagdB - minMagdB;
  }
  #endregion
  //─────────────────────────────────────────────────────────────────
}
