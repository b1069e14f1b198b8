using System.Collections.Generic;

/// <summary>
/// An entry of the top row of the menu bar; choosing it fills the bottom row with its actions.
/// </summary>
public class TopMenuButtonAction : MenuButtonAction
{
    public TopMenuButtonAction(string text, MenuButtonAction[] actions)
        : this(text, false, actions)
    {
    }

    /// <param name="hideBottomBar">Whether the bottom row is hidden while this entry is chosen
    /// (e.g. an entry with a single page needs no row of its own).</param>
    public TopMenuButtonAction(string text, bool hideBottomBar, MenuButtonAction[] actions)
        : base(text)
    {
        HideBottomBar = hideBottomBar;
        Actions = actions;
    }

    /// <summary>The bottom-row actions of this entry, in order.</summary>
    public MenuButtonAction[] Actions { get; private set; }

    public bool HideBottomBar { get; private set; }

    public IEnumerable<MenuButtonAction> GetActions()
    {
        return Actions;
    }
}
