using UnityEngine;
using UnityEngine.UI;

public class BreakOutNoteLabel : MonoBehaviour {

  public Text Text;
  public Image Background;
  public RectTransform RectTransform;

  public void SetNoteName(string noteName) {
    this.Text.text = noteName;
  }

  public void SetPosition(float position) {
    UIRectTransformUtility.SetAnchoredPositionY(this.RectTransform, position);
  }

  /// <summary>
  /// The background takes the height of the label's slot; its width stays as it is.
  /// </summary>
  public void SetBackground(float opacity, float height) {
    UIRectTransformUtility.SetSizeDeltaY(this.Background.GetComponent<RectTransform>(), height);
    this.Background.SetOpacity(opacity);
  }
}
