/// <summary>
/// Basic menu button that shows its action's Text and runs its Action on click.
/// </summary>
public class MenuButton : MenuButtonBase<OnClickMenuButtonAction>
{
    public MenuButton()
    {
    }

    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;
    }

    protected override void FireCallback()
    {
        ButtonAction.Action();
    }
}
