/*
 * One mission end list row; the page writes a learning into its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionEndMenuPageItem : MonoBehaviour
{
    public Text label;
}
