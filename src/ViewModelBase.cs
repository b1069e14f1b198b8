using System;

public abstract class ViewModelBase : IPropertyChangedNotifier
{
	/// <summary>
	/// Event triggered when the model's data changes.
	/// </summary>
	public event Action PropertyChanged;

	/// <summary>
	/// Trigger the PropertyChanged event.
	/// </summary>
	public void NotifyPropertyChanged()
	{
		// The local copy keeps the check and the call on the same delegate, even if a listener is
		// removed in between.
		var handler = PropertyChanged;

		//Trigger an event if the listeners are attached.
		if (handler != null)
			handler();
	}
}
