/// <summary>
/// A menu button that runs a callback when clicked.
/// </summary>
public class OnClickMenuButtonAction : MenuButtonAction
{
    public OnClickMenuButtonAction(string text, System.Action action)
        : base(text)
    {
        Action = action;
    }

    public System.Action Action { get; private set; }
}
