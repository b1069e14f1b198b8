using System;

/// <summary>
/// Represents an action in a <see cref="DropdownGroupMenuItem"/>.  It is stored in <see cref="DropdownGroupMenuItem.Actions"/>
/// </summary>
/// <seealso cref="DropdownGroupMenuItem"/>
public class ButtonAction : BaseAction
{
	/// <summary>
	/// One button of a DropdownGroupMenuItem. isDefault is false unless it is passed in.
	/// </summary>
	public ButtonAction(string text, Action action, bool isDefault = false)
	{
		Text = text;
		Action = action;
		IsDefault = isDefault;
	}

	public string Text { get; private set; }

	public Action Action { get; private set; }

	public bool IsDefault { get; private set; }
}
