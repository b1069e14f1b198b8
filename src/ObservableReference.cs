/*
 * Holds one reference and keeps a single callback subscribed to that object's PropertyChanged
 * event, moving the subscription when the reference is replaced and dropping it on null.
 */
using System;

public class ObservableReference<T> where T : class, IPropertyChangedNotifier
{
	private readonly Action onPropertyChangedCallback;

	private T value;

	public T Value
	{
		get
		{
			return value;
		}
		set
		{
			if (this.value != value) 
			{
				if (this.value != null) 
				{
					this.value.PropertyChanged -= onPropertyChangedCallback;
				}
				this.value = value;
				if (this.value != null) 
				{
					this.value.PropertyChanged += onPropertyChangedCallback;
				}
			}
		}
	}

	public ObservableReference (Action onPropertyChanged)
	{
		this.onPropertyChangedCallback = onPropertyChanged;
		return;
	}
}
