/// <summary>
/// Adds an on/off button pair. ToggleButtons shows exactly one of the two, starting with the off
/// button in Awake. Toggling marks the row read and swaps the buttons, and stale rows hide both.
/// </summary>
public abstract class NotificationContentWithToggle<T> : NotificationContent<T> where T : NotificationBase
{
	public UnityEngine.UI.Button ToggleButtonOn;
	public UnityEngine.UI.Button ToggleButtonOff;

	private void Awake()
	{
		ToggleButtons(false);
	}

	public virtual void OnToggle(bool toggledOn)
	{
		MarkAsRead();
		ToggleButtons(toggledOn);
	}

	protected void ToggleButtons(bool toggledOn)
	{
		ToggleButtonOn.gameObject.SetActive(toggledOn);
		ToggleButtonOff.gameObject.SetActive(!toggledOn);
	}

	protected override void ShowAsStale()
	{
		base.ShowAsStale();
		ToggleButtonOn.gameObject.SetActive(false);
		ToggleButtonOff.gameObject.SetActive(false);
	}
}
