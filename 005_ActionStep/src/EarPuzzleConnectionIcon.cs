using UnityEngine;

public class EarPuzzleConnectionIcon : MonoBehaviour
{
  public GameObject GreaterThanIndicator;
  public GameObject LessThanIndicator;
  public GameObject EqualIndicator;

  public void Initialize(Connection newValue)
  {
    // Reset all three so that exactly one shows, or none for any other value.
    GreaterThanIndicator.SetActive(false);
    LessThanIndicator.SetActive(false);
    EqualIndicator.SetActive(false);
    switch (newValue)
    {
      case Connection.GreaterThan:
        GreaterThanIndicator.SetActive(true);
        break;
      // MinorThan uses the less-than indicator.
      case Connection.MinorThan:
        LessThanIndicator.SetActive(true);
        break;
      case Connection.Equal:
        EqualIndicator.SetActive(true);
        break;
      default:
        break;
    }
  }
}
