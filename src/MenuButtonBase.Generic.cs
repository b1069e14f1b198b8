/// <summary>
/// Adds a typed ButtonAction. Initialize stores the action before the base Initialize, so the
/// subclass Initialize can already read it.
/// </summary>
public abstract class MenuButtonBase<T> : MenuButtonBase
        where T : MenuButtonAction
{
    protected MenuButtonBase()
    {
    }

    public T ButtonAction { get; private set; }

    public void Initialize(MenuButtonHighlight highlight, T buttonAction)
    {
        this.ButtonAction = buttonAction;
        this.Initialize(highlight);
    }
}
