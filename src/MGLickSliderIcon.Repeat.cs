/*
 * Holds inspector references to an icon image and a check-mark object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MGLickSliderIcon : MonoBehaviour
{
    public Image   Icon;
    public GameObject CheckMark;
}
