/*
 * Groups menu actions under one title. The group counts as visible only while at least one of its
 * DropdownMenuItem entries is visible, so other action kinds never make it show. The typed views
 * use as-casts and drop entries of other types.
 */
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base class represents a <see cref="DefaultMenuPage"/>. 
/// </summary>
public class DropdownMenuItemGroup : BaseAction
{
	/// <summary>
	/// The bottom-bar flags are set after the chained constructor runs; the shorter overload leaves
	/// both false.
	/// </summary>
	public DropdownMenuItemGroup(string text, bool loginrequired, bool hideBottomBar, bool hideBottomBarBackground, params BaseAction[] MenuItems)
		: this(text, loginrequired, MenuItems)
	{
		HideBottomBar = hideBottomBar;
        HideBottomBarBackground = hideBottomBarBackground;
	}

	public DropdownMenuItemGroup(string text, bool loginrequired, params BaseAction[] MenuItems)
	{
		Text = text;
		Actions = MenuItems;
        RequiresSignup = loginrequired;
    }

	public string Text { get; private set; }

	public BaseAction[] Actions { get; private set; }

    public bool HideBottomBar { get; private set; }

    public bool HideBottomBarBackground { get; private set; }

    public override bool ShouldShow
    {
        get { return GetDropdownMenuItems().Any(item => item.ShouldShow); }
    }

    public IEnumerable<DropdownMenuItem> GetDropdownMenuItems()
    {
        return Actions.Select(action => action as DropdownMenuItem).Where(dropdownMenuItem => dropdownMenuItem != null);
    }

    public IEnumerable<NotificationAction> GetNotificationActions()
    {
        return Actions.Select(action => action as NotificationAction).Where(notificationAction => notificationAction != null);
    }
}
