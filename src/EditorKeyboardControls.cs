using UnityEngine;

/// <summary>
/// Serializable so the Inspector can assign listeners.
/// </summary>
[System.Serializable]
public class KeyboardEvent : UnityEngine.Events.UnityEvent<EditorAction> { }

/// <summary>
///   Contains various keyboard controls for use in the Editor. These specific controls only apply to the Editor.
/// </summary>
public class EditorKeyboardControls : MonoBehaviour
{
	public KeyboardEvent KeyboardEvent;

	void Update() {
		if(!PlatformDefines.Mobile) {
			// Only one action fires per frame. If both keys go down together, Space wins.
			if(Input.GetKeyDown(KeyCode.Space)) {
				KeyboardEvent.Invoke(EditorAction.TogglePause);
			}
			else if (Input.GetKeyDown(KeyCode.Return)) {
				KeyboardEvent.Invoke(EditorAction.SkipToBeginning);
			}
		}
	}
}
