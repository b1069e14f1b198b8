using UnityEngine.UI;

/// <summary>
/// Adds on and off toggle buttons, of which exactly one is visible at a time. Toggling marks the
/// item read and switches which button shows. A stale item hides both buttons.
/// </summary>
public abstract class NotificationItemWithToggle<T> : NotificationItem<T> where T : NewsData {
	public Button ToggleButtonOn;
	public Button ToggleButtonOff;

	private void Awake() {
		// Starts in the off state, with only the off button shown.
		ToggleButtons(false);
	}

	public virtual void OnToggle(bool toggledValue) {
		MarkAsRead();
		ToggleButtons(toggledValue);
	}

	protected void ToggleButtons(bool toggledValue) {
		ToggleButtonOn.gameObject.SetActive(toggledValue);
		ToggleButtonOff.gameObject.SetActive(!toggledValue);
	}

	protected override void ShowAsStale() {
		base.ShowAsStale();
		ToggleButtonOn.gameObject.SetActive(false);
		ToggleButtonOff.gameObject.SetActive(false);
	}
}
