/*
 * Base for the per-platform audio managers: a singleton MonoBehaviour that holds the current input
 * and output port lists, output volume and IO buffer duration, and raises an event when one of
 * them changes. Subclasses feed native state into ListPossiblyChanged and SetProperty. These
 * update the property through a setter delegate and invoke the matching event only when the value
 * differs. Start registers the singleton and sets both port lists to empty lists; OnDestroy
 * unregisters it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class PlatformAudioManager : SingletonBehaviour<PlatformAudioManager>
{
	public event Action DeviceUnplugged;
	public event Action<List<OutputPortType>> OutputsChanged;
	public event Action<List<InputPortType>> InputsChanged;
	public event Action<double> OutputVolumeChanged;
	public event Action<double> IOBufferDurationChanged;
	
	public List<InputPortType> Inputs { get; protected set; }
	public List<OutputPortType> Outputs { get; protected set; }
	public double OutputVolume { get; protected set; }
	public double IOBufferDuration { get; protected set; }

	/// <summary>
	/// Emits the current Inputs first, then one value for each InputsChanged. The value is true
	/// when a HeadsetMic or USBAudio input is present.
	/// </summary>
	public IObservable<bool> DeviceHasExternalInput()
	{
		return Observable.FromEvent<List<InputPortType>>(action => InputsChanged += action, action => InputsChanged -= action)
				.StartWith(Inputs)
				.Select(inputs => inputs != null 
					&& Inputs.Any(input => input == InputPortType.HeadsetMic || input == InputPortType.USBAudio));
	}

	public enum InputPortType
	{
		Unknown,
		LineIn,
		BuiltInMic,
		HeadsetMic,
		BluetoothHFP,
		USBAudio,
		CarAudio,
		Headphone
	}
	
	public enum OutputPortType 
	{
		Unknown,
		LineOut,
		Headphones,
		BluetoothA2DP,
		BuiltInReceiver,
		BuiltInSpeaker,
		HDMI,
		AirPlay,
		BluetoothLE,
		BluetoothHFP,
		USBAudio,
		CarAudio
	}
	
	public virtual void Start()
	{
		RegisterSingleton();
		Inputs = new List<InputPortType>();
		Outputs = new List<OutputPortType>();
	}
	
	public virtual void OnDestroy()
	{
		UnregisterSingleton();
	}

	protected void RaiseDeviceUnplugged() { RaiseEvent(DeviceUnplugged); }
	protected void RaiseOutputsChanged(List<OutputPortType> storeItemsUIData) { RaiseEvent(OutputsChanged, storeItemsUIData); }
	protected void RaiseInputsChanged(List<InputPortType> storeItemsUIData) { RaiseEvent(InputsChanged, storeItemsUIData); }
	protected void RaiseOutputVolumeChanged(double outputVolume) { RaiseEvent(OutputVolumeChanged, outputVolume); }
	
	protected void RaiseIOBufferDurationChanged(double ioBufferDuration) { RaiseEvent(IOBufferDurationChanged, ioBufferDuration); }
	
	/// <summary>
	/// Parses a comma-separated list of enum names such as "BuiltInMic,HeadsetMic". Empty pieces
	/// are skipped, so an empty string yields an empty list, while an unknown name makes Enum.Parse
	/// throw.
	/// </summary>
	protected void ListPossiblyChanged<TEnum>(string value, List<TEnum> storedList, Action<List<TEnum>> setPropertyAction, Action<List<TEnum>> eventAction)
		where TEnum : struct, IConvertible
	{
		var values = value.Split(',');
		var typeList = new List<TEnum>();
		foreach (var item in values)
		{
			if (item == string.Empty)
				continue;
			typeList.Add((TEnum)Enum.Parse(typeof(TEnum), item));
		}
	
		ListPossiblyChanged(typeList, storedList, setPropertyAction, eventAction);
	}
	
	
	protected void ListPossiblyChanged<TEnum>(List<TEnum> newList, List<TEnum> storedList, Action<List<TEnum>> setPropertyAction, Action<List<TEnum>> eventAction)
		where TEnum : struct
	{	
		// Sorting in place makes the comparison independent of order, so the same ports reported
		// in a different order raise no event.
		newList.Sort();
		
		// A null stored list always counts as a change.
		if (storedList == null || !newList.SequenceEqual(storedList))
		{
			setPropertyAction(newList);
			RaiseEvent(eventAction, newList);
		}
	}
	
	/// <summary>
	/// Returns whether the value changed. Equality goes through IEquatable, so for doubles any
	/// difference at all counts as a change.
	/// </summary>
	protected bool SetProperty<T>(T value, T storedValue, Action<T> setPropertyAction, Action<T> eventAction) where T : IEquatable<T>
	{
		bool changed = !value.Equals(storedValue);
		if (changed)
		{
			setPropertyAction(value);
			RaiseEvent(eventAction, value);
		}
		return changed;
	}
	
	/// <summary>
	/// A null delegate means there are no subscribers; skipping the call avoids a
	/// NullReferenceException.
	/// </summary>
	protected void RaiseEvent<TVal>(Action<TVal> eventCallback, TVal raiseVal)
	{
		if (eventCallback != null)
			eventCallback(raiseVal);
	}
	
	protected void RaiseEvent(Action eventCallback)
	{
		if (eventCallback != null)
			eventCallback();
	}
}
