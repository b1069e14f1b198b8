/*
 * Shows one of three relation indicators for a connection type. All three are hidden first, so
 * reinitializing never leaves two visible, and an unlisted type leaves none shown.
 */
using UnityEngine;

public class EarPuzzleConnectionIcon : MonoBehaviour
{
  public GameObject GreaterThanIndicator;
  public GameObject LessThanIndicator;
  public GameObject EqualIndicator;

  public void Initialize(EarPuzzleConnectionType newValue)
  {
    GreaterThanIndicator.SetActive(false);
    LessThanIndicator.SetActive(false);
    EqualIndicator.SetActive(false);
    switch (newValue)
    {
      case EarPuzzleConnectionType.GreaterThan:
        GreaterThanIndicator.SetActive(true);
        break;
      case EarPuzzleConnectionType.MinorThan:
        LessThanIndicator.SetActive(true);
        break;
      case EarPuzzleConnectionType.Equal:
        EqualIndicator.SetActive(true);
        break;
      default:
        break;
    }
  }
}
