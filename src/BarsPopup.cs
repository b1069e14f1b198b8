/*
 * Popup for the edit-mode, fill and trim bar actions: the click handlers forward EditorAction
 * values, OnActionActiveToggled enables or disables the matching ActionButton instead of hiding
 * it, and ShowNoteAndClose swaps the buttons for a short message before the popup closes itself.
 * Awake runs the base setup, then publishes this instance through the static Instance property.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class BarsPopup : PositionedPopup {
  public static BarsPopup Instance { get; private set; }
  const float TextFadeTime = 0.3f;
  const float PopupAutoCloseTime = 1.2f;

  [SerializeField]
  ActionButton trimButton = default;

  [SerializeField]
  ActionButton fillButton = default;

  [SerializeField]
  ActionButton editModeButton = default;

  [SerializeField]
  Transform noteContent = default;

  [SerializeField]
  Text noteText = default;

  protected override void Awake() {
    base.Awake();
    BarsPopup.Instance = this;
  }

  #region Action handlers

  public void OnEditModeClick() {
    TriggerEditorAction(EditorAction.BarsEdit);
  }

  public void OnFillClick() {
    TriggerEditorAction(EditorAction.BarsFill);
  }

  public void OnTrimClick() {
    TriggerEditorAction(EditorAction.BarsTrim);
  }

  #endregion


  /// <summary>
  /// Hides the main content and shows the note area, fades the note text's alpha to 1 over
  /// TextFadeTime (0.3 s), then hands Close to DelayedCall with PopupAutoCloseTime (1.2 s), so no
  /// user action is needed to dismiss it.
  /// </summary>
  public void ShowNoteAndClose(string note) {
    this.content.gameObject.SetActive(false);
    this.noteContent.gameObject.SetActive(true);

    ShortcutExtensions46.DOFade(this.noteText, 1f, TextFadeTime);
    this.noteText.text = note;

    this.DelayedCall(PopupAutoCloseTime, () => {
      Close();
    });
  }

  protected override void OnActionActiveToggled(EditorAction action, bool enabled) {
    switch (action) {
      case EditorAction.BarsEdit:
        this.editModeButton.IsActionEnabled = enabled;
        break;
      case EditorAction.BarsFill:
        this.fillButton.IsActionEnabled = enabled;
        break;
      case EditorAction.BarsTrim:
        this.trimButton.IsActionEnabled = enabled;
        break;
      default:
        break;
    }
  }
}
