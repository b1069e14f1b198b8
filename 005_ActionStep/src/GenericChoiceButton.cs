using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector references for one choice button; UpdateContents writes the label through Text.
/// </summary>
public class GenericChoiceButton : MonoBehaviour
{
	public Text Text;
	public RectTransform RectTransform;
}
