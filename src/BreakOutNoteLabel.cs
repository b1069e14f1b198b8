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
  /// The height argument is applied as the background's width size, as the paddle also does for its
  /// height.
  /// </summary>
  public void SetBackground(float opacity, float height) {
    UIRectTransformUtility.SetSizeDeltaX(this.Background.GetComponent<RectTransform>(), height);
    this.Background.SetOpacity(opacity);
  }
}
