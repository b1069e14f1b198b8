/*
 * Holds a text label over a key range and moves its root back to vertical zero each time it is
 * enabled, keeping its horizontal position.
 */
using UnityEngine;
using UnityEngine.UI;

public class PianoKeyLabeledRange:MonoBehaviour
{
 public Text label;
 public RectTransform rootRect;
 public RectTransform rangeRect;
 public void ResetVerticalPosition()
 {
  Vector2 position=rootRect.anchoredPosition;
  position.y=0f;
  rootRect.anchoredPosition=position;
 }
 private void OnEnable()
 {
  ResetVerticalPosition();
 }
}
