using System;

/// <summary>
/// A bottom row of its own: the factory gives the CustomMenuBar prefab that MenuButtonManager
/// places instead of a button.
/// </summary>
public class BottomMenuCustomButtonAction : MenuButtonAction
{
    private readonly Func<CustomMenuBar> menuBarFactory;

    public BottomMenuCustomButtonAction(Func<CustomMenuBar> menuBarFactory)
        : base(string.Empty)
    {
        this.menuBarFactory = menuBarFactory;
    }

    public CustomMenuBar GetMenuBarPrefab()
    {
        return menuBarFactory();
    }
}
