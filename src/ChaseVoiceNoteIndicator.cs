using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Behaviour that resembles a "note" indicator in the vertical voice minigames and
/// is spawned every time an actual note is recorded.
/// </summary>
[RequireComponent(typeof(RectTransform), typeof(CanvasGroup))]
public class ChaseVoiceNoteIndicator : MonoBehaviour {

  public RectTransform RectTransform { get; private set; }
  public CanvasGroup CanvasGroup { get; private set; }

  // Call this only once upon instantiation
  private void Awake() {
    this.RectTransform = this.GetComponent<RectTransform>();
    this.CanvasGroup = this.GetComponent<CanvasGroup>();
  }

  public void AnimateFromRectTransform(RectTransform lastSpawn, float targetY, float animationDuration, Action onComplete) {
    // Both anchors sit on lastSpawn's anchorMax, so a zero anchoredPosition starts exactly there.
    this.RectTransform.anchorMin = lastSpawn.anchorMax;
    this.RectTransform.anchorMax = lastSpawn.anchorMax;
    this.RectTransform.anchoredPosition = Vector2.zero;
    this.CanvasGroup.alpha = 1.0f;
    // Rise and fade share one duration and ease. onComplete must not be null, because taking its
    // Invoke method throws at once.
    this.RectTransform.DOAnchorPosY(targetY, animationDuration).SetEase(Ease.OutExpo).OnComplete(onComplete.Invoke);
    this.CanvasGroup.DOFade(0f, animationDuration).SetEase(Ease.OutExpo);

  }
}
