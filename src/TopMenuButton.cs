/*
 * A top-bar button that fills the bottom bar with its action's sub-actions. Its badge is the sum
 * of their notification counts, updated through subscriptions made in Initialize. When any menu
 * page opens whose type matches one of its actions' MenuPage, it focuses itself and shows that
 * action's bottom buttons. FilterFunction drops page actions whose ShouldShow is false, and
 * HideBottomBar hides the bottom bar and stops it taking input.
 */
using System.Linq;
using UnityEngine;

public class TopMenuButton : MenuButtonBase<TopMenuButtonAction>
{
    public MenuButtonManager BottomButtonManager { get; private set; }

    public NotificationCircle NotificationCircle;

    protected override void Initialize()
    {
        // A null action Text leaves the label as it is, as with the Profile entry.
        if (ButtonAction.Text != null && Text != null)
        {
            Text.text = ButtonAction.Text;
        }

        foreach (var buttonAction in ButtonAction.GetActions())
        {
            buttonAction.NotificationCountChanged += this.RefreshNotifications;
        }
        RefreshNotifications();
    }

    protected override void Awake()
    {
        base.Awake();
        // Requires MenuManager.Instance at Awake. The handler is removed in OnDestroy.
        MenuManager.Instance.MenuOpened += MenuManager_MenuOpened;
    }

    void OnDestroy()
    {
        // ButtonAction is null if Initialize never ran, so there is nothing to unsubscribe then.
        if (ButtonAction != null)
        {
            foreach (var buttonAction in ButtonAction.GetActions())
            {
                buttonAction.NotificationCountChanged -= this.RefreshNotifications;
            }           
        }

        if (MenuManager.Instance != null)
        {
            MenuManager.Instance.MenuOpened -= MenuManager_MenuOpened;
        }
    }

    public void Initialize(MenuButtonHighlight highlight, TopMenuButtonAction buttonAction, MenuButtonManager bottomButtonManager)
    {
        // Stored for ShowBottomButtons, which every click and matching page-open relies on.
        this.BottomButtonManager = bottomButtonManager;
        base.Initialize(highlight, buttonAction);
    }

    protected override void FireCallback()
    {
        ShowBottomButtons();
    }

    private bool FilterFunction(MenuButtonAction action)
    {
        BottomMenuPageButtonAction bottomMenuButtonAction = action as BottomMenuPageButtonAction;
        if (bottomMenuButtonAction == null) 
        {
            // Actions other than BottomMenuPageButtonAction are always kept.
            return true;
        }
        return bottomMenuButtonAction.ShouldShow;
    }

    private void RefreshNotifications()
    {
        // For example, children reporting 2, 0 and 1 give a badge of 3.
        NotificationCircle.Count = ButtonAction.GetActions().Sum(a => a.GetNotificationCount());
    }

    private void MenuManager_MenuOpened(MenuPage obj)
    {
        if (ButtonAction == null)
        {
            return;
        }

        foreach (var menuPage in ButtonAction.GetActions())
        {
            if (menuPage.MenuPage == obj.GetType())
            {
                // The button focuses without going through OnClicked, so the bottom bar is rebuilt
                // around the opened page and no click action fires.
                this.Focus();
                ShowBottomButtons(menuPage);
                break;
            }
        }
    }

    private void ShowBottomButtons(MenuButtonAction rightMostAction = null)
    {
        var filteredAction = 
            ButtonAction.Actions.Where(FilterFunction).ToArray();
        BottomButtonManager.ReplaceButtons(
            rightMostAction,
            filteredAction
        );
        // With HideBottomBar, the bar becomes invisible and stops taking clicks while keeping its
        // buttons.
        BottomButtonManager.MenuBarCanvasGroup.alpha = 
            ButtonAction.HideBottomBar ? 0 : 1;
        BottomButtonManager.MenuBarCanvasGroup.blocksRaycasts = 
            !ButtonAction.HideBottomBar;
    }
}
