/*
 * Opens the activity page and creates its view only once, clearing the notification count and
 * marking notifications as seen.
 */
#region Using Directives

using UnityEngine;

#endregion

public class ProfileActivityMenuPage : TopMenuPage<ProfileActivityMenuPage>
{

#region Private Variables

	[SerializeField] private ProfileActivityView activityViewPrefab;

	private ProfileActivityView activityViewInstance;

#endregion


#region TopMenuPage override

	protected override void Open()
	{
		base.Open();

		// Later opens stop here, so the reset below runs only on the first open.
		if (activityViewInstance != null)
		{
			return;
		}

		activityViewInstance = ((RectTransform) Content.transform).InstantiateUGUI(activityViewPrefab);
		activityViewInstance.Initialize();

		NotificationHandler.NotificationCount = 0;

        ProfileActivityNotifications.MarkAsSeen();
	}

#endregion

}
