/*
 * Sets the label text and starts an endless 0.8-second yoyo fade toward alpha 0.7.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StatusTextBox : MonoBehaviour
{
  const float BlinkAlpha = .7f;
  const float BlinkTime = .8f;

  [SerializeField] Text label;

  public void SetText(string text)
  {
    label.text = text;
    label.DOFade(BlinkAlpha, BlinkTime).SetLoops(-1, LoopType.Yoyo);
  }
}
