/*
 * Holds one slider step's icon image and its checkmark object.
 */
using UnityEngine;
using UnityEngine.UI;

public class MGLickSliderIcon : MonoBehaviour
{
    public Image Icon;
    public GameObject CheckMark;
}
