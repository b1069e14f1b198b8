/*
 * A row with a label and a main button, as used by the navigation panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavigationControlsRow : MonoBehaviour {
    public Text RowLabel;
    public Button MainButton;
}
