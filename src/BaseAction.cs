/// <summary>
/// Represents an action that can be taken in a menu.  It is stored in <see cref="DropdownMenuItemGroup.Actions"/>.
/// </summary>
/// <seealso cref="DropdownMenuItemGroup"/>
public abstract class BaseAction
{
    /// <summary>
    /// Every action is shown unless a subclass overrides ShouldShow. RequiresSignup stays false
    /// unless a subclass sets it.
    /// </summary>
    protected BaseAction()
    {
    }

    /// <summary>
    /// Gets whether the action should be shown in the menu.  
    /// This is false in the <see cref="CallbackAction"/>.
    /// </summary>
    public virtual bool ShouldShow
    {
        get { return true; }
    }

    /// <summary>
    /// Is true for actions that need a signup.
    /// </summary>
    public bool RequiresSignup { get; protected set; }
}
