/// <summary>
/// Represents the menu item button and modal menu for large 
/// </summary>
public class DropdownGroupMenuItem : BaseAction
{
	/// <summary>
	/// This overload needs no signup. The actions array is stored as passed, including when it is
	/// empty.
	/// </summary>
	public DropdownGroupMenuItem(string text, params ButtonAction[] actions)
		: this(text, false, actions)
	{
	}

	public DropdownGroupMenuItem(string text, bool loginrequired, params ButtonAction[] actions)
	{
		Text = text;
		Actions = actions;
        RequiresSignup = loginrequired;
    }

	public string Text { get; private set; }

	public ButtonAction[] Actions { get; private set; }
}
