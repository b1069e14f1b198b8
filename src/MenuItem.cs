using System;

/// <summary>
/// One entry of a menu: a title, what selecting it does, whether it can be chosen now and whether
/// it is highlighted. Subclasses that stand for a page say which page, how many notifications it
/// has and how it opens.
/// </summary>
public abstract class MenuItem
{
    private readonly Func<Boolean> isAvailable;

    protected MenuItem(String title, Action onSelect = null, Func<Boolean> isAvailable = null, Boolean isHighlighted = false)
    {
        Title = title;
        OnSelect = onSelect;
        this.isAvailable = isAvailable;
        IsHighlighted = isHighlighted;
    }

    /// <summary>Raised when the entry's notification count changes.</summary>
    public event Action NotificationsChanged;

    public String Title { get; private set; }

    /// <summary>What selecting the entry does besides opening its page; may be null.</summary>
    public Action OnSelect { get; private set; }

    public Boolean IsHighlighted { get; set; }

    /// <summary>Entries without an availability check can always be chosen.</summary>
    public Boolean IsAvailable
    {
        get { return isAvailable == null || isAvailable(); }
    }

    /// <summary>The page the entry opens, or null.</summary>
    public virtual Type MenuPage
    {
        get { return null; }
    }

    public virtual Int32 GetNotificationCount()
    {
        return 0;
    }

    public virtual void OpenMenu()
    {
    }

    protected void OnNotificationsChanged()
    {
        Action handler = NotificationsChanged;
        if (handler != null)
        {
            handler();
        }
    }
}
