/*
 * Singleton popup: Show calls CreateInstance, sets the instance's text and opens it; Hide closes
 * it and does nothing if no instance exists.
 */
using UnityEngine.UI;

public class TextAnnotationPopup : AnimatedMenuPage<TextAnnotationPopup> {
	public Text Text;
	
	public static void Show(string text) {
		CreateInstance();
		Instance.ShowInstance(text);
	}
	
	private void ShowInstance(string text) {
		Text.text = text;

		Open();
	}

	public static void Hide() {
		if (Instance == null) {
			return;
		}

		Instance.Close();
	}
}
