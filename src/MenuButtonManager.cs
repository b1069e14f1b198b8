using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of menu buttons (the menu bar's top or bottom row, or a page's tabs). ReplaceButtons
/// lays out one button for each action, sharing MenuButtonHighlight; the kind of action picks the
/// button: a top-row entry, a page button, a click button, or a custom bar of its own.
/// </summary>
public class MenuButtonManager : MonoBehaviour
{
    /// <summary>Marks the focused button of this row.</summary>
    public MenuButtonHighlight MenuButtonHighlight;
    /// <summary>For the top row: the row that shows the chosen entry's actions.</summary>
    public MenuButtonManager BottomButtonManager;
    /// <summary>Fades and blocks the whole row.</summary>
    public CanvasGroup MenuBarCanvasGroup;
    /// <summary>Where the buttons are placed; this object when not set.</summary>
    public RectTransform ButtonContainer;
    /// <summary>The bottom row's search button, shown only while a page offers search; may be unset.</summary>
    public UnityEngine.UI.Button SearchButton;

    public TopMenuButton TopMenuButtonPrefab;
    public BottomMenuButton BottomMenuButtonPrefab;
    public MenuButton MenuButtonPrefab;
    public MenuExpandableButton ExpandableButtonPrefab;

    private readonly List<MenuButtonBase> buttons = new List<MenuButtonBase>();
    private readonly List<MenuButtonAction> actions = new List<MenuButtonAction>();

    /// <summary>The buttons of the row, in the order of their actions.</summary>
    public List<MenuButtonBase> Buttons
    {
        get { return buttons; }
    }

    /// <summary>
    /// Shows one button for each action. Given the same actions again, the buttons are kept.
    /// The button of focusedAction is clicked (a button that has the focus already ignores it);
    /// with no focusedAction, a row that was laid out anew clicks its first button.
    /// </summary>
    public void ReplaceButtons(MenuButtonAction focusedAction, MenuButtonAction[] newActions)
    {
        bool rebuilt = false;
        if (!SameActions(newActions))
        {
            ClearButtons();
            foreach (var action in newActions)
            {
                buttons.Add(CreateButton(action));
                actions.Add(action);
            }
            rebuilt = true;
        }

        int index = focusedAction != null ? actions.IndexOf(focusedAction) : (rebuilt ? 0 : -1);
        if (index >= 0 && index < buttons.Count)
        {
            buttons[index].OnClicked();
        }
    }

    /// <summary>
    /// Shows one button for each action with none focused: a row laid out anew clicks its first
    /// button.
    /// </summary>
    public void ReplaceButtons(params MenuButtonAction[] newActions)
    {
        ReplaceButtons(null, newActions);
    }

    private bool SameActions(MenuButtonAction[] newActions)
    {
        if (newActions.Length != actions.Count)
        {
            return false;
        }
        for (int i = 0; i < newActions.Length; i++)
        {
            if (!ReferenceEquals(newActions[i], actions[i]))
            {
                return false;
            }
        }
        return true;
    }

    private void ClearButtons()
    {
        MenuButtonHighlight.Clear();
        foreach (var button in buttons)
        {
            Destroy(button.gameObject);
        }
        buttons.Clear();
        actions.Clear();
    }

    private MenuButtonBase CreateButton(MenuButtonAction action)
    {
        Transform parent = ButtonContainer != null ? ButtonContainer : transform;

        var topAction = action as TopMenuButtonAction;
        if (topAction != null)
        {
            var button = parent.InstantiateAndPrepare(TopMenuButtonPrefab);
            button.Initialize(MenuButtonHighlight, topAction, BottomButtonManager);
            return button;
        }

        var pageAction = action as BottomMenuPageButtonAction;
        if (pageAction != null)
        {
            var button = parent.InstantiateAndPrepare(BottomMenuButtonPrefab);
            button.Initialize(MenuButtonHighlight, pageAction);
            return button;
        }

        var customAction = action as BottomMenuCustomButtonAction;
        if (customAction != null)
        {
            var bar = parent.InstantiateAndPrepare(customAction.GetMenuBarPrefab());
            bar.Initialize(MenuButtonHighlight, customAction);
            return bar;
        }

        var expandableAction = action as OnClickMenuExpandableButtonAction;
        if (expandableAction != null)
        {
            var group = parent.InstantiateAndPrepare(ExpandableButtonPrefab);
            group.Initialize(MenuButtonHighlight, expandableAction);
            return group;
        }

        var clickAction = (OnClickMenuButtonAction)action;
        var clickButton = parent.InstantiateAndPrepare(MenuButtonPrefab);
        clickButton.Initialize(MenuButtonHighlight, clickAction);
        return clickButton;
    }
}
