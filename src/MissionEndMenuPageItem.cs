/*
 * One learning row on the mission end page: a text label and a background image.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionEndMenuPageItem : MonoBehaviour
{
    public Text TextLabel;
    public Image ImageBackground;
}
