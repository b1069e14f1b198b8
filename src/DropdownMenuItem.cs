/*
 * Describes a top-level menu entry tied to a page type. Its visibility comes from an optional
 * condition. The page type is reached by reflection both to open it and to read its notification
 * count. The count source is looked up lazily on the first request and cached, and its change
 * callback is bound at that point so later changes raise NotificationCountChanged.
 */
using System;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Top level menu item that will either call an <see cref="Action"/> or will transition to a submenu.
/// </summary>
public class DropdownMenuItem : NotificationAction
{
    /// <summary>
    /// Set on the first successful lookup and reused afterwards; while the page type lacks the
    /// field it stays null, and each request repeats the lookup and returns 0.
    /// </summary>
    private BindableInt notificationHandler;

    public DropdownMenuItem(string text, Type menuPage, System.Action showCallback = null, Func<bool> showCondition = null, bool loginRequired = false)
	{
		Text = text;
		MenuPage = menuPage;
		ShowCallback = showCallback;
		ShowCondition = showCondition;
        RequiresSignup = loginRequired;
    }

	public string Text { get; private set; }

	public Type MenuPage { get; private set; }

	public System.Action ShowCallback { get; private set; }

	public Func<bool> ShowCondition { get; private set; }

    public override bool ShouldShow
    {
        get { return ShowCondition == null || ShowCondition(); }
    }

    public override int GetNotificationCount()
    {
        if (notificationHandler == null)
        {
            var field = MenuPage.GetField("NotificationHandler", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            if (field == null)
            {
                return 0;
            }
            notificationHandler = field.GetValue(null) as BindableInt;
            notificationHandler.BindOnValueChangeCallback(OnNotificationCountChanged);
        }
        return notificationHandler.NotificationCount;
    }

    public void Show()
    {
        // Invokes the page type's public static parameterless Show, with inherited statics
        // included by FlattenHierarchy.
        MenuPage.GetMethod("Show", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy, null, Type.EmptyTypes, null).Invoke(null, null);
    }
}
