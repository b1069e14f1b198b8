using UnityEngine;
using Zenject;

/// Simple component that will block double clicking on Unity UI buttons.
/// There is no way to tell for an arbitrary onClick to be blocked except the receiver disables the button or collider.
/// This script does it automatically. Alternative could be to put a modal flag or canvas group to block clicks altogether.
public class DoubleClickBlocker : MonoBehaviour {
	private UnityEngine.UI.Button button;
	private Collider buttonCollider;

	/// <summary>
	/// -1 means idle. A click sets the count to 30, and Update re-enables the button when it
	/// reaches 0, so it stays disabled for 31 frames.
	/// </summary>
	private int framesToWait = -1;
	private const int delay = 30;

	void Awake() {
		button = GetComponent<UnityEngine.UI.Button>();
		if (button != null) {
			button.onClick.AddListener(() => {
				StartWaiting();
			});
		}
	}

	/// <summary>
	/// Re-enabled on disable, so a button turned off mid-wait does not come back non-interactable.
	/// </summary>
	void OnDisable() {
		EnableButton(true);
		framesToWait = -1;
	}

	void Update() {
		if (framesToWait == 0) {
			EnableButton(true);
		}
		if (framesToWait >= 0) {
			framesToWait--;
		}
	}

	void OnClick() {
		if (buttonCollider == null) {
			buttonCollider = GetComponent<Collider>();
		}
		StartWaiting();
	}

	private void StartWaiting() {
		EnableButton(false);
		framesToWait = delay;
	}

	private void EnableButton(bool value) {
		if (button != null) {
			button.interactable = value;
		}
		if (buttonCollider != null) {
			buttonCollider.enabled = value;
		}
	}
}
