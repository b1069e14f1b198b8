using System;

/// <summary>
/// What one button of the menu bar stands for: its label, the page it opens (if any) and the
/// notification count its dot shows. MenuButtonManager makes the button that fits each kind.
/// </summary>
public abstract class MenuButtonAction
{
    protected MenuButtonAction(string text)
    {
        Text = text;
    }

    /// <summary>The button's label; null or empty for buttons without one.</summary>
    public string Text { get; private set; }

    /// <summary>The page type the button opens, or null when it opens no page.</summary>
    public virtual Type MenuPage
    {
        get { return null; }
    }

    /// <summary>Raised when GetNotificationCount would answer differently.</summary>
    public event Action NotificationCountChanged;

    /// <summary>The number shown on the button's notification dot; 0 hides it.</summary>
    public virtual int GetNotificationCount()
    {
        return 0;
    }

    protected void OnNotificationCountChanged()
    {
        if (NotificationCountChanged != null)
        {
            NotificationCountChanged();
        }
    }
}
