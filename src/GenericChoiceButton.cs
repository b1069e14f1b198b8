using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Inspector references for one choice button; UpdateContents writes the label through Text.
/// </summary>
public class GenericChoiceButton : MonoBehaviour
{
	/// <summary>The buttons of a two-button box, by index: the first confirms, the second cancels.</summary>
	public enum Choice
	{
		Ok,
		Cancel
	}

	public Text Text;
	public RectTransform RectTransform;
}
