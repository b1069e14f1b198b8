/*
 * Menu entry that opens page type T and reports its notification count, finding both through
 * reflection on public static members of T and its base types. It looks for a parameterless Show
 * method, which SimpleMenuPageBase<T> supplies, and an optional NotificationHandler field.
 */
using System;

public class MenuPageItem<T> : MenuItem where T : SimpleMenuPageBase<T>
{
    private BindableInt notificationHandler;

    public MenuPageItem(String title, Action onSelect = null, Func<Boolean> isAvailable = null, Boolean isHighlighted = false)
        : base(title, onSelect, isAvailable, isHighlighted)
    {
    }

    public override Type MenuPage
    {
        get { return typeof(T); }
    }

    public override Int32 GetNotificationCount()
    {
        if (notificationHandler == null)
        {
            // FlattenHierarchy lets the lookup find a public static field declared on a base class
            // of T.
            var handlerField = typeof(T).GetField("NotificationHandler",
                                              System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags
                                                                                                          .
                                                                                                          Static
                                                                                                          | System
                                                                                                             .Reflection
                                                                                                             .BindingFlags
                                                                                                             .FlattenHierarchy);
            if (handlerField == null)
            {
                // Nothing is cached on this path, so the reflection lookup runs again on every
                // call.
                return 0;
            }

            notificationHandler = handlerField.GetValue(null) as BindableInt;
            // Bound once, when the handler is first cached, so later count changes reach this
            // item's OnNotificationsChanged.
            notificationHandler.BindOnValueChangeCallback(OnNotificationsChanged);
        }

        return notificationHandler.NotificationCount;
    }

    public override void OpenMenu()
    {
        // Only a public static overload with no parameters matches; one declared on a base class
        // counts too.
        var showMethod = typeof(T).GetMethod("Show",
                                             System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.FlattenHierarchy,
                                             null, Type.EmptyTypes, null);
        if (showMethod == null)
        {
            throw new Exception("Show method could not be found in " + typeof(T));
        }

        showMethod.Invoke(null, null);
    }
}


/// <summary>
/// Base for self-typed pages, giving each page type the static Show that MenuPageItem&lt;T&gt;
/// finds through reflection.
/// </summary>
public abstract class SimpleMenuPageBase<T> : AnimatedMenuPage<T> where T : SimpleMenuPageBase<T>
{
    public static void Show()
    {
        // Each call creates a new page instance and opens it.
        CreateInstance().Open();
    }
}
