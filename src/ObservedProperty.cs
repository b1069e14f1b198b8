using System;
using System.Collections.Generic;

/// <summary>
/// A value that calls its owner back whenever it is set to a different value.
/// </summary>
public class ObservedProperty<T>
{
    private readonly Action onChanged;
    private T value;

    public ObservedProperty(Action onChanged)
    {
        this.onChanged = onChanged;
    }

    public T Value
    {
        get { return value; }
        set
        {
            if (EqualityComparer<T>.Default.Equals(this.value, value))
                return;
            this.value = value;
            if (onChanged != null)
                onChanged();
        }
    }
}
