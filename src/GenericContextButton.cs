/*
 * Holds references to a context button's image, label and bottom line.
 */
using UnityEngine;
using UnityEngine.UI;

public class GenericContextButton : MonoBehaviour
{
	public Image Image;
	public Text Text;
	public Image BottomLine;
}
