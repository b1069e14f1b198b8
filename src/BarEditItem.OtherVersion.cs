using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

/// <summary>
/// Bar cell that reports taps and long presses through the click callback. A press that turns into
/// a drag reports neither.
/// </summary>
public class BarEditItem : MonoBehaviour {
  [SerializeField]
  Image barFillImage = default;

  BarEditPopup addBarPopup = null;
  BarEditPopup removeBarPopup = null;
  BarEditController.OnBarEditItemClickEvent onClickCallback = default;
  bool isPossibleLongClick = false;
  bool isDragging = false;
  bool isSelected = false;
  Coroutine longClickCoroutine = null;
  /// <summary>
  /// Seconds a press must be held, without dragging, before it counts as a long click.
  /// </summary>
  float longClickTime = 0.2f;

  public int OnsetTick { get; set; }
  public int DurationTicks { get; set; }

  /// <summary>
  /// Whether the BarEditItem is selected or not
  /// </summary>
  public bool Selected {
    get {
      return isSelected;
    }
    set {
      this.isSelected = value;
    }
  }

  #region Initialization

  void Awake() {
    AddEventTriggers();
  }

  /// <summary>
  /// Initialize the BarEditItem UI
  /// </summary>
  /// <param name="color">Color to set the BarEditItem</param>
  /// <param name="shouldAnimate">Whether the UI items should be animated or not</param>
  /// <param name="animationTime">Total animation time to grow the bar (if enabled)</param>
  public void SetColor(Color color, bool shouldAnimate, float animationTime = 0) {
    if (barFillImage == null)
      return;
    barFillImage.color = color;

    if (shouldAnimate) {
      // Animate the bar
      this.transform.SetScale(0);
      // Grows from zero to full size. With the default animationTime of 0 the bar reaches full
      // size at once.
      this.transform.DOScale(1, animationTime);
    }
  }

  public void SetOnClickCallback(BarEditController.OnBarEditItemClickEvent callback) {
    this.onClickCallback = callback;
  }

  public void SetAddBarPopup(BarEditPopup popup) {
    this.addBarPopup = popup;
  }

  public void SetRemoveBarPopup(BarEditPopup popup) {
    this.removeBarPopup = popup;
  }

  public void ClosePopups() {
    if (this.addBarPopup != null) {
      this.addBarPopup.Close();
      // Dropping the reference makes a second ClosePopups call a no-op instead of closing the same
      // popup again.
      this.addBarPopup = null;
    }

    if (this.removeBarPopup != null) {
      this.removeBarPopup.Close();
      this.removeBarPopup = null;
    }
  }

  public void SetItemSize(Vector2 size) {
    // Sizes the fill image, not this item's own RectTransform.
    var rect = barFillImage.GetComponent<RectTransform>();
    rect.SetWidth(size.x);
    rect.SetHeight(size.y);
  }


  #endregion

  #region Click handler

  public void HandleOnPointerDown() {
    this.isPossibleLongClick = true;
    // Starts the hold timer. The coroutine later decides whether this press became a long click.
    if (this.longClickCoroutine != null)
      StopCoroutine(this.longClickCoroutine);
    this.longClickCoroutine = StartCoroutine(StartLongClickDetection());
  }

  public void HandleOnPointerUp() {
    // if the user didn't drag for a long click,
    // the long click is not triggered and it seems
    // like a simple click without any hold and move.
    if (this.isPossibleLongClick && !this.isDragging) {
      TriggerShortClick();
    }
    this.isPossibleLongClick = false;
  }

  #endregion

  #region Drag handler

  public void HandleOnBeginDrag() {
    this.isDragging = true;
  }

  public void HandleOnEndDrag() {
    this.isDragging = false;
  }

  #endregion

  #region Custom methods

  void AddEventTriggers() {
    this.gameObject.AddEventTrigger(EventTriggerType.PointerDown, HandleOnPointerDown);
    this.gameObject.AddEventTrigger(EventTriggerType.PointerUp, HandleOnPointerUp);
    this.gameObject.AddEventTrigger(EventTriggerType.BeginDrag, HandleOnBeginDrag);
    this.gameObject.AddEventTrigger(EventTriggerType.EndDrag, HandleOnEndDrag);
  }

  void TriggerShortClick() {
    if (this.onClickCallback != null)
      this.onClickCallback(this, false);
  }

  void TriggerLongClick() {
    // Cleared first so that the coming pointer-up is not also reported as a short click.
    this.isPossibleLongClick = false;
    if (this.onClickCallback != null)
      this.onClickCallback(this, true);
  }

  IEnumerator StartLongClickDetection() {
    yield return new WaitForSeconds(this.longClickTime);
    // Re-checked after the wait, so a release or a drag during the hold cancels the long click.
    if (this.isPossibleLongClick && !this.isDragging) {
      TriggerLongClick();
    }
  }

  #endregion
}
