/// <summary>
/// A menu button that runs a callback when clicked.
/// </summary>
public class OnClickMenuButtonAction : MenuButtonAction
{
    public OnClickMenuButtonAction(string text, System.Action action, bool isDefault = false)
        : base(text)
    {
        Action = action;
        IsDefault = isDefault;
    }

    public System.Action Action { get; private set; }

    /// <summary>In an expandable button's row, the child clicked when the row is focused.</summary>
    public bool IsDefault { get; private set; }
}
