using System;

/// <summary>
/// Manages a ViewModel between any number subscribers. The consumers are implicitly subscribed 
/// when the property is assigned and will get notified from the property changed event.
/// </summary>.
public class ViewModelProperty<T> where T:class, IPropertyChangedNotifier
{
	/// <summary>
	/// Cached assigned value. 
	/// </summary>
	private T value;

	/// <summary>
	/// Callback to trigger when the property changes.
	/// </summary>
	private Action onPropertyChangedCallback;

	/// <summary>
	/// Constructor.
	/// </summary>
	/// <param name="onPropertyChangedCallback">Callback to trigger when data changes.</param>
	public ViewModelProperty(Action onPropertyChangedCallback)
	{
		this.onPropertyChangedCallback = onPropertyChangedCallback;
	}

	/// <summary>
	/// The ViewModel that provides binding properties that can be used by different views.
	/// </summary>.
	public T Value
	{
		get { return value; }

		set
		{
			// T is a class, so this is a reference comparison. Assigning the same instance again
			// does nothing, which keeps the callback from being subscribed twice.
			if (this.value != value)
			{
				// Detach from the old model first so it no longer calls the callback. Assigning
				// null only detaches, and the setter itself never invokes the callback.
				if (this.value != null)
					this.value.PropertyChanged -= onPropertyChangedCallback;

				this.value = value;

				if (this.value != null)
					this.value.PropertyChanged += onPropertyChangedCallback;
			}
		}
	}
}
