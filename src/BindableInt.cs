/*
 * Stores one int and calls a single callback only when a new value differs from the stored one.
 */
using System;

public class BindableInt
{
    int backingFieldInt;
    Action OnValueChanged;

    public int NotificationCount
    {
        get
        {
            return backingFieldInt;
        }
        set
        {
            if (backingFieldInt != value)
            {
                backingFieldInt = value;
                if (OnValueChanged != null)
                {
                    OnValueChanged();
                }
            }
        }
    }

    public void BindOnValueChangeCallback(Action callback)
    {
        // Binding replaces any earlier callback instead of adding another one.
        OnValueChanged = callback;
    }
}
