/*
 * Icon and label pair that the pause menu copies into its status popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenuModeButton : MonoBehaviour
{
  public Image ModeIcon;
  public Text ModeTextfield;
}
