using System;

/// <summary>
/// Holds the item a view shows and calls the view back when the item held reports a change of its
/// progress (Rateable.Changed); setting another item calls nothing (the view shows it itself).
/// </summary>
public class DirtyProperty<T> where T : class
{
    private readonly Action onDirty;
    private T value;

    public DirtyProperty(Action onDirty)
    {
        this.onDirty = onDirty;
    }

    public T Value
    {
        get { return value; }
        set
        {
            if (ReferenceEquals(this.value, value))
            {
                return;
            }

            var old = this.value as Rateable;
            if (old != null)
            {
                old.Changed -= MarkDirty;
            }

            this.value = value;

            var current = value as Rateable;
            if (current != null)
            {
                current.Changed += MarkDirty;
            }
        }
    }

    private void MarkDirty()
    {
        if (onDirty != null)
        {
            onDirty();
        }
    }
}
