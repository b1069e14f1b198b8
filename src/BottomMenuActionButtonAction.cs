/// <summary>
/// A bottom-row button without a label (an icon) that runs a callback, e.g. opening a search.
/// </summary>
public class BottomMenuActionButtonAction : OnClickMenuButtonAction
{
    public BottomMenuActionButtonAction(System.Action action)
        : base(string.Empty, action)
    {
    }
}
