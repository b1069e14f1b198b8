/*
 * Defines the entries a navigation menu can hold, and each one reports through ShouldShow whether
 * it should appear. Sections group other items and are visible only if they hold a menu bar or a
 * visible page. PageItem reaches its page type by reflection, calling a public static Show method
 * and reading a static NotificationHandler field, and it relays that handler's change callback as
 * its own event.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class HiddenActionItem : NavigationItem
{
    public HiddenActionItem(Action action)
    {
        Action = action;
    }

    public override bool ShouldShow
    {
        get
        {
            return false;
        }
    }

    public Action Action { get; private set; }
}

public class ActionItem : NavigationItem
{
    public ActionItem(string text, Action action)
    {
        Text = text;
        Action = action;
    }

    public string Text { get; private set; }

    public Action Action { get; private set; }
}

public abstract class NavigationItem
{
    public virtual bool ShouldShow
    {
        get { return true; }
    }
}

public class MenuBarItem : NavigationItem
{
    private readonly Func<CustomMenuBar> menuBarFactory;

    public MenuBarItem(Func<CustomMenuBar> menuBarFactory)
    {
        this.menuBarFactory = menuBarFactory;
    }

    public CustomMenuBar CreateMenuBar()
    {
        return menuBarFactory();
    }
}

public class ActionGroupItem : NavigationItem
{
    public ActionGroupItem(string text, params ActionItem[] actions)
    {
        Text = text;
        Actions = actions;
    }

    public string Text { get; private set; }

    public ActionItem[] Actions { get; private set; }
}

public class PageItem : NavigationItem
{
    /// <summary>
    /// Looked up lazily on the first GetNotificationCount call and then kept, so the callback is
    /// bound only once.
    /// </summary>
    private BindableInt notificationHandler;
    
    #region Public Properties
    public string Text { get; private set; }
    public Type MenuPage { get; private set; }
    public Action ShowCallback { get; private set; }
    public Func<bool> ShowCondition { get; private set; }

    public override bool ShouldShow
    {
        // With no condition the page is always shown; otherwise the condition is evaluated on
        // every read.
        get { return ShowCondition == null || ShowCondition(); }
    }
    #endregion

    public PageItem(string text, Type menuPage, Action showCallback = null, Func<bool> showCondition = null)
    {
        Text = text;
        MenuPage = menuPage;
        ShowCallback = showCallback;
        ShowCondition = showCondition;
    }

    #region Public Methods
    public int GetNotificationCount()
    {
        if (notificationHandler == null)
        {
            // FlattenHierarchy also finds the field when a base class of the page type declares
            // it.
            var fieldInfo = MenuPage.GetField("NotificationHandler", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (fieldInfo == null)
            {
                return 0;
            }

            notificationHandler = fieldInfo.GetValue(null) as BindableInt;
            notificationHandler.BindOnValueChangeCallback(OnNotificationCountChanged);
        }

        return notificationHandler.NotificationCount;
    }

    public void ShowPage()
    {
        // Looks up a public static parameterless Show on the page type or its bases and calls it
        // without an instance.
        MenuPage.GetMethod("Show", BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null).Invoke(null, null);
    }
    #endregion

    #region EventHandlers
    private void OnNotificationCountChanged()
    {
        if (NotificationCountChanged != null)
        {
            NotificationCountChanged();
        }
    }
    #endregion
    
    public event Action NotificationCountChanged;
}

public class HiddenTriggerItem : NavigationItem
{
    public HiddenTriggerItem(Action action)
    {
        Action = action;
    }

    public override bool ShouldShow
    {
        get
        {
            return false;
        }
    }

    public Action Action { get; private set; }
}

public class SectionItem : NavigationItem
{
    /// <summary>
    /// Chains to the other constructor for the text and items, then sets HideBottomBar, which
    /// otherwise stays false.
    /// </summary>
    public SectionItem(string text, bool hideBottomBar, params NavigationItem[] actions) : this(text, actions)
    {
        HideBottomBar = hideBottomBar;
    }

    public SectionItem(string text, params NavigationItem[] actions)
    {
        Text = text;
        Actions = actions;
    }

    public string Text { get; private set; }

    public NavigationItem[] Actions { get; private set; }

    public bool HideBottomBar { get; private set; }

    public override bool ShouldShow
    {
        get
        {
            var actions = Actions;
            // A section holding a MenuBarItem always counts as visible; otherwise at least one of
            // its PageItems must pass its own ShouldShow, so a section of only action items is
            // hidden.
            if (actions.Any(action => action is MenuBarItem) || GetPageItems().Any(page => page.ShouldShow))
            {
                return true;
            }

            return false;
        }
    }

    public System.Collections.Generic.IEnumerable<PageItem> GetPageItems()
    {
        var actions = Actions;
        // Items that are not PageItems become null in the Select and are dropped by the Where,
        // leaving only pages in their original order; the query is lazy and runs again on each
        // enumeration.
        return actions.Select(action => action as PageItem).Where(page => page != null);
    }
}
