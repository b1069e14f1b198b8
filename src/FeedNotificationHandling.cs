/*
 * Shows or hides the menu bar's bottom search button through its GameObject, and does nothing when
 * that button is not assigned.
 */
using UnityEngine.UI;

public static class FeedNotificationHandling
{
	public static void ShowSearchButton()
	{
		Button searchButton = MenuPage<MenuBar>.Instance.BottomButtonManager.SearchButton;
		if (searchButton != null)
		{
			searchButton.gameObject.SetActive(true);
		}
	}

	public static void HideSearchButton()
	{
		Button searchButton = MenuPage<MenuBar>.Instance.BottomButtonManager.SearchButton;
		if (searchButton != null)
		{
			searchButton.gameObject.SetActive(false);
		}
	}
}
