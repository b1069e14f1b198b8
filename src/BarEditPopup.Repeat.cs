/*
 * Popup offering insert and remove actions for selected bars: the two click handlers forward
 * EditorAction values through TriggerEditorAction, and OnActionActiveToggled shows or hides the
 * matching button with SetActive. Awake runs the base setup first, then publishes this instance
 * through the static Instance property.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BarEditPopup : PositionedPopup {
  public static BarEditPopup Instance { get; private set; }

  [SerializeField]
  GameObject insertButton = default;

  [SerializeField]
  GameObject removeButton = default;

  [SerializeField]
  Text removeText = default;

  /// <summary>
  /// Write-only label setter; only values above 1 take the plural, so 3 gives "Remove 3 bars" while
  /// 1 and 0 give "Remove 1 bar" and "Remove 0 bar".
  /// </summary>
  public int NoOfSelectedBars {
    set {
      var text = "Remove " + value.ToString() + " ";
      text += value > 1 ? "bars" : "bar";
      this.removeText.text = text;
    }
  }

  protected override void Awake() {
    base.Awake();
    BarEditPopup.Instance = this;
  }

  #region Action handlers

  public void OnInsertClick() {
    TriggerEditorAction(EditorAction.BarsInsert);
  }

  public void OnRemoveClick() {
    TriggerEditorAction(EditorAction.BarsRemove);
  }

  #endregion

  protected override void OnActionActiveToggled(EditorAction action, bool enabled) {
    switch (action) {
      case EditorAction.BarsInsert:
        this.insertButton.SetActive(enabled);
        break;
      case EditorAction.BarsRemove:
        this.removeButton.SetActive(enabled);
        break;
      default:
        break;
    }
  }
}
