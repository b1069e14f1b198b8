/// <summary>
/// Abstract button for BottomMenuCustomButtonAction, with Initialize and FireCallback overridden to
/// do nothing.
/// </summary>
public abstract class CustomMenuBar : MenuButtonBase<BottomMenuCustomButtonAction>
{
    protected CustomMenuBar()
    {
    }

    protected override void Initialize()
    {

    }

    protected override void FireCallback()
    {
        
    }
}
