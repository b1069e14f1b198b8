/*
 * Menu entry that is never shown and only carries a callback to run.
 */
using System;

public class SubMenuAction : BaseAction
{
	public SubMenuAction(Action action)
	{
		Action = action;
	}

	public override bool ShouldShow
	{
		get { return false; }
	}

	public Action Action { get; private set; }
}
