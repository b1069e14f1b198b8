/*
 * Briefly shows a hint saying which pitch direction the next notes must take. Show sets the icon
 * and text, then a coroutine fades the group in, holds it 2.5 seconds and fades it out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Contains some texts that change, depending on the user interaction
/// </summary>
public class EarPuzzleFeedback : MonoBehaviour
{
  public EarPuzzleConnectionIcon Icon;

  public Text Text2;

  public CanvasGroup CanvasGroup;

  const float Duration = 2.5f;
  const float FadeInSpeed = 10.0f;
  const float FadeOutSpeed = 1.0f;

  public void Start()
  {
    CanvasGroup.alpha = 0;
  }

  public void Show(EarPuzzleConnectionType next)
  {
    Icon.Initialize(next);
    switch (next)
    {
      case EarPuzzleConnectionType.GreaterThan:
        Text2.text = ", notes must go <i>down</i> in pitch";
        break;
      case EarPuzzleConnectionType.MinorThan:
        Text2.text = ", notes must go <i>up</i> in pitch";
        break;
      case EarPuzzleConnectionType.Equal:
        Text2.text = ", notes must keep the <i>same</i> pitch";
        break;
      default:
        // An unrecognized type changes no text and starts no animation, though the icon has
        // already been reset.
        return;
    }

    // Stopping the running animation makes quick repeated hints restart from invisible.
    StopAllCoroutines();
    StartCoroutine(Animate());
  }

  IEnumerator Animate()
  {
    CanvasGroup.alpha = 0;

    // Fade in
    while (CanvasGroup.alpha < 1)
    {
      // At speed 10 the fade-in takes about 0.1 seconds; the fade-out at speed 1 takes about one
      // second.
      CanvasGroup.alpha += FadeInSpeed * Time.deltaTime;
      yield return null;
    }

    yield return new WaitForSeconds(Duration);

    // Fade out
    while (CanvasGroup.alpha > 0)
    {
      CanvasGroup.alpha -= FadeOutSpeed * Time.deltaTime;
      yield return null;
    }
  }
}
