/*
 * Menu action that is never shown in the menu and only carries a callback to run.
 */
using System;

public class CallbackAction : BaseAction
{
	public CallbackAction(Action callback)
	{
		Action = callback;
	}

	public override bool ShouldShow
	{
		get { return false; }
	}

	public Action Action { get; private set; }
}
