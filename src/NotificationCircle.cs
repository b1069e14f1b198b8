using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The red dot of a button that shows how many notifications wait; the dot is hidden at 0. The
/// component sits on the button itself, so the button's own visibility is left to its users.
/// </summary>
public class NotificationCircle : MonoBehaviour
{
    /// <summary>The dot shown while Count is above 0.</summary>
    public GameObject Circle;
    [Tooltip("Optional")]
    public Text CountText;

    private int count;

    public int Count
    {
        get { return count; }
        set
        {
            count = value;
            if (Circle != null)
            {
                Circle.SetActive(value > 0);
            }
            if (CountText != null)
            {
                CountText.text = value.ToString();
            }
        }
    }
}
