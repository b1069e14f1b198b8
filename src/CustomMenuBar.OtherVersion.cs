/// <summary>
/// Both hooks are empty, so a click only focuses the button.
/// </summary>
public abstract class CustomMenuBar : MenuButtonBase<CustomMenuButtonAction>
{
    protected override void Initialize()
    {
    }

    protected override void FireCallback()
    {
    }
}
