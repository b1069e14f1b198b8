/// <summary>
/// Read-only record for one home shortcut: its label, the deep-link path it opens, the icon index
/// into the page's sprites, and whether dummy profiles may use it.
/// </summary>
public class HomeSmartLinkData
{
	public string Label { get; private set; }

	public string DeepLink { get; private set; }

	public bool AllowDummyUser { get; private set; }

	public IconName Icon { get; private set; }

	public HomeSmartLinkData(string label, string deepLink, IconName icon, bool allowDummyUser)
	{
		Label = label;
		DeepLink = deepLink;
		Icon = icon;
		AllowDummyUser = allowDummyUser;
	}
}
