/*
 * Exposes a write-only Text property that sets the serialized header label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SongListHeader : MonoBehaviour {
	[SerializeField]
	private Text headerText;

	public string Text {
		set {
			headerText.text = value;
		}
	}
}
