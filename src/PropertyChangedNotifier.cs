/*
 * Base class giving subclasses a PropertyChanged event backed by a private delegate, which
 * NotifyPropertyChanged invokes when any handler is attached.
 */
using System;
using System.Collections.Generic;

public abstract class PropertyChangedNotifier : IPropertyChangedNotifier
{
	public event Action PropertyChanged
	{
		add
		{
			propertyChanged = (Action)Delegate.Combine(propertyChanged, value);
		}
		remove
		{
			propertyChanged = (Action)Delegate.Remove(propertyChanged, value);
		}
	}

	public void NotifyPropertyChanged ()
	{
		if (propertyChanged != null)
		{
			propertyChanged();
		}
		return;
	}

	private Action propertyChanged;
}
