using System;

/// <summary>
/// Keeps a notification count and raises an event when it changes
/// </summary>
public class NotificationHandler
{
	/// <summary>
	/// The empty delegate lets the event be raised without a null check when nothing is subscribed.
	/// </summary>
	public event Action NotificationCountChanged = delegate { };

	private int m_notificationCount;

	public int NotificationCount
	{
		get
		{
			return this.m_notificationCount;
		}
		set
		{
			// Assigning the same count again raises no event.
			if (m_notificationCount != value)
			{
				m_notificationCount = value;
				NotificationCountChanged();
			}
		}
	}
}

/// <summary>
/// Notification handler of a single top level menu
/// </summary>
public class NotificationHandler<T> : NotificationHandler
	where T : TopMenuPage<T>
{
}

/// <summary>
/// Page for the top level menu, adds some additional functionality
/// </summary>
public class TopMenuPage<T> : AnimatedMenuPage<T> where T : TopMenuPage<T>
{
	/// <summary>
	/// There is one handler per closed type T. It is shared by all instances and exists even when
	/// no page does.
	/// </summary>
	public static NotificationHandler<T> NotificationHandler = new NotificationHandler<T>();

	/// <summary>
	/// Opens the menu
	/// </summary>
	public static void Show()
	{
		CreateInstance();
		Instance.ShowInstance();
	}
	
	/// <summary>
	/// Hides the other menus and opens this menu
	/// </summary>
	private void ShowInstance()
	{
		MenuManager.Instance.HideMenus(this);
		PrivarenMenuManager.SendMenuNavigatorFSMEvent("GoToNothing");
		this.Open();

		// The returning-user popup is shown at most once. The flag is cleared so later Show calls
		// skip it.
		if (ProfileManager.Instance.ShouldShowReturningWeeklyPopup)
		{
			SimpleMenuPage<WeeklyPlanReturningUser>.Show();
			ProfileManager.Instance.ShouldShowReturningWeeklyPopup = false;
		}
	}
}
