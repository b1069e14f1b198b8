using System;
using System.Reflection;

/// <summary>
/// A bottom-row button that opens a menu page. The page type must have a public static
/// parameterless Show; its notification count is read from the page type's public static
/// NotificationHandler field when it has one (declared or inherited).
/// </summary>
public class BottomMenuPageButtonAction : MenuButtonAction
{
    private readonly Type menuPage;
    private BindableInt notificationHandler;

    public BottomMenuPageButtonAction(string text, Type menuPage, System.Action showCallback, Func<bool> showCondition)
        : base(text)
    {
        this.menuPage = menuPage;
        ShowCallback = showCallback;
        ShowCondition = showCondition;
    }

    public override Type MenuPage
    {
        get { return menuPage; }
    }

    /// <summary>Called after the page was opened; may be null.</summary>
    public System.Action ShowCallback { get; private set; }

    /// <summary>Decides whether the button is listed; null means always.</summary>
    public Func<bool> ShowCondition { get; private set; }

    public bool ShouldShow
    {
        get { return ShowCondition == null || ShowCondition(); }
    }

    public override int GetNotificationCount()
    {
        // Looked up and subscribed once, then kept.
        if (notificationHandler == null)
        {
            var field = menuPage.GetField("NotificationHandler", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (field == null)
            {
                return 0;
            }
            notificationHandler = field.GetValue(null) as BindableInt;
            if (notificationHandler == null)
            {
                return 0;
            }
            notificationHandler.BindOnValueChangeCallback(OnNotificationCountChanged);
        }
        return notificationHandler.NotificationCount;
    }

    /// <summary>Opens the page.</summary>
    public void Action()
    {
        menuPage.GetMethod("Show", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy, null, Type.EmptyTypes, null).Invoke(null, null);
    }
}
