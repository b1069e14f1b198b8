using System;

/// <summary>
/// A model that tells its observers when its data changed.
/// </summary>
public interface IPropertyChangedNotifier
{
    event Action PropertyChanged;
}
