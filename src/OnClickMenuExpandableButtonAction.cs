/// <summary>
/// A menu button that opens into a row of click buttons (e.g. the song page's "Leaderboards" with
/// My Level, Global and Friends); MenuExpandableButton shows it, one child button per action.
/// </summary>
public class OnClickMenuExpandableButtonAction : MenuButtonAction
{
    public OnClickMenuExpandableButtonAction(string text, OnClickMenuButtonAction[] actions)
        : base(text)
    {
        Actions = actions;
    }

    public OnClickMenuButtonAction[] Actions { get; private set; }
}
