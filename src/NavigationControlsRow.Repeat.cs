/*
 * Holds one navigation row's title label and seek button.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationControlsRow : MonoBehaviour
{
	public Text RowLabel;
	public Button MainButton;
}
