/*
 * A top-bar tab owns a set of bottom actions. Its badge is their summed notification count, and
 * clicking or opening one of their pages shows its bottom buttons.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TopMenuButton : MenuButtonBase<TopMenuButtonAction>
{
    public MenuButtonManager BottomButtonManager { get; private set; }
    public NotificationCircle NotificationCircle;

    protected override void Initialize()
    {
        if (ButtonAction.Text != null && Text != null)
        {
            Text.text = ButtonAction.Text;
        }

        foreach (IMenuNotificationSource notificationSource in ButtonAction.GetButtons())
        {
            // Each source's change event recomputes the badge; OnDestroy removes the same
            // handlers.
            notificationSource.NotificationCountChanged += RefreshNotifications;
        }

        RefreshNotifications();
    }

    protected override void Awake()
    {
        base.Awake();

        // Hooks page-open events so a page opened elsewhere moves focus to the tab that lists it.
        MenuManager.Instance.MenuOpened += MenuManager_MenuOpened;
    }

    private void OnDestroy()
    {
        // ButtonAction stays null when Initialize never ran.
        if (ButtonAction != null)
        {
            foreach (IMenuNotificationSource notificationSource in ButtonAction.GetButtons())
            {
                notificationSource.NotificationCountChanged -= RefreshNotifications;
            }
        }

        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.MenuOpened -= MenuManager_MenuOpened;
        }
    }

    public void Initialize(MenuButtonHighlight pHighlight, TopMenuButtonAction pButtonAction, MenuButtonManager pBottomButtons)
    {
        BottomButtonManager = pBottomButtons;
        Initialize(pHighlight, pButtonAction);
    }

    protected override void FireCallback()
    {
        ShowBottomButtons();
    }

    private bool FilterFunction(MenuButtonActionBase pButton)
    {
        BottomMenuButtonAction button = pButton as BottomMenuButtonAction;
        if (button == null)
        {
            // Actions that are not bottom actions are always shown.
            return true;
        }

        return button.ShouldShow;
    }

    private void RefreshNotifications()
    {
        NotificationCircle.Count = ButtonAction.GetButtons().Sum(_ => _.GetNotificationCount());
    }

    private void MenuManager_MenuOpened(MenuPage pMenuPage)
    {
        if (ButtonAction == null)
        {
            return;
        }

        foreach (BottomMenuButtonAction button in ButtonAction.GetBottomMenuButtonActions())
        {
            // Focus is called directly instead of OnClicked, so this path skips the signup check
            // and FireCallback. The bottom buttons are then shown with the matching action
            // focused, and only the first match counts.
            if (button.MenuPage == pMenuPage.GetType())
            {
                Focus();

                ShowBottomButtons(button);
                break;
            }
        }
    }

    private void ShowBottomButtons(MenuButtonActionBase pFocusedButton = null)
    {
        var filteredButtons = ButtonAction.Actions.Where(FilterFunction).ToArray();
        BottomButtonManager.ReplaceButtons(pFocusedButton, filteredButtons);

        // HideBottomBar makes the bottom bar invisible and stops it receiving raycasts.
        BottomButtonManager.MenuBarCanvasGroup.alpha = ButtonAction.HideBottomBar ? 0 : 1;
        BottomButtonManager.MenuBarCanvasGroup.blocksRaycasts = !ButtonAction.HideBottomBar;
        BottomButtonManager.ShowBackground(!ButtonAction.HideBottomBarBackground);
    }
}
