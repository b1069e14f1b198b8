/// <summary>
/// Adds accept and refuse buttons; any choice marks the row read and stale, which greys the
/// headline and hides both buttons.
/// </summary>
public abstract class NotificationContentWithChoice<T> : NotificationContent<T> where T : NotificationBase
{
	public UnityEngine.UI.Button AcceptButton;
	public UnityEngine.UI.Button RefuseButton;

	public virtual void OnChoiceMade(bool chosen)
	{
		MarkAsStale();
	}

	protected override void ShowAsStale()
	{
		base.ShowAsStale();
		AcceptButton.gameObject.SetActive(false);
		RefuseButton.gameObject.SetActive(false);
	}
}
