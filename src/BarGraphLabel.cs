/*
 * Sets the text of a serialized UI Text and warns in Awake if that Text was left unassigned.
 */
using UnityEngine;

public class BarGraphLabel : MonoBehaviour {
	[SerializeField]
	protected UnityEngine.UI.Text labelText;

	void Awake () {
		if (labelText == null) {
			Debug.LogWarning("BarGraphLabel LabelText not assigned in inspector");
		}
	}
	
	public void SetLabelText(string text) {
		labelText.text = text;
	}
}
