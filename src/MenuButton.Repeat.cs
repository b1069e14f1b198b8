/*
 * Labels the button from its action and runs the action's delegate on click.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MenuButtonBase<MenuButtonAction>
{
    protected override void Initialize()
    {
        Text.text = ButtonAction.Text;
    }

    protected override void FireCallback()
    {
        ButtonAction.Action();
    }
}
