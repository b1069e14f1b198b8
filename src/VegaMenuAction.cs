/*
 * Wraps a menu-bar factory; each GetMenubar call invokes it anew.
 */
using System;

public class VegaMenuAction : BaseAction
{
	private readonly Func<CustomMenuBar> menuBar;

	public VegaMenuAction(Func<CustomMenuBar> MenuBar)
	{
		this.menuBar = MenuBar;
	}

	public CustomMenuBar GetMenubar()
	{
		return menuBar();
	}
}
