/*
 * Menu page that hosts one profile activity view, created on first open and told where the menu
 * was opened from.
 */
using UnityEngine;

public class ProfileActivityMenuPage : TopMenuPage<ProfileActivityMenuPage> {

	#region Inspector variables

	[SerializeField] ProfileActivityView activityViewPrefab = null;

	#endregion

	#region Public methods

	public static void Show(string shownFrom) {
		// ShownFrom holds the caller's value only while the base Show call runs and is cleared
		// afterwards.
		ShownFrom = shownFrom;
		TopMenuPage<ProfileActivityMenuPage>.Show();
		ShownFrom = null;
	}

	#endregion

	// Where the menu was opened.
	static string ShownFrom;

	ProfileActivityView activityViewInstance;

	#region Inherited



	protected override void Open() {
		base.Open();
		// Reopening reuses the existing view, so initialization and notification clearing happen
		// only on the first open.
		if (activityViewInstance != null)
			return;
		activityViewInstance = InstantiateExtensions.InstantiateAndPrepare( Content, activityViewPrefab, false, null );
		activityViewInstance.Initialize(ShownFrom);

		// (Removes the badge on the Home screen menu button for notification.)
		NotificationHandler.NotificationCount = 0;
		ProfileActivityNotifications.MarkAsSeen();
	}

	#endregion

}
