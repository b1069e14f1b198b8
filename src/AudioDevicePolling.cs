using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/**
 * \brief Connects to the audio backend and watches for changes in available
 * input/output devices. Exposes observables for reacting to the changes.
 */
public class AudioDevicePolling : MonoBehaviour
{
	/// new audio input device became available
	private static readonly Subject<string> inputConnected = new Subject<string>();
	/// <summary>
	/// The subjects are static: subscribers get events from any instance, and the streams never
	/// complete.
	/// </summary>
	public static readonly IObservable<string> InputConnected = inputConnected;

	/// audio input device became unavailable
	private static readonly Subject<string> inputDisconnected = new Subject<string>();
	public static readonly IObservable<string> InputDisconnected = inputDisconnected;

	/// new audio output device became available
	private static readonly Subject<string> outputConnected = new Subject<string>();
	public static readonly IObservable<string> OutputConnected = outputConnected;

	/// audio output device became unavailable
	private static readonly Subject<string> outputDisconnected = new Subject<string>();
	public static readonly IObservable<string> OutputDisconnected = outputDisconnected;

	// Last known devices
	private List<string> inputDevices;
	private List<string> outputDevices;

	private AudioEngine _audioEngine;

	/// <summary>
	/// Read on every poll, so a change of the selected device type applies on the next tick.
	/// </summary>
	private string DeviceType {
		get {
			return _audioEngine.SelectedDevices.HasValue ? _audioEngine.SelectedDevices.Value.DeviceType : string.Empty;
		}
	}

	/// <summary>
	/// Without an AudioEngine no polling is set up and the subjects never emit.
	/// </summary>
	private void Start()
	{
		if (AudioEngine.Instance != null)
		{
			_audioEngine = AudioEngine.Instance;

			// Observable that returns the currently active device type
			var deviceTypeObservable =
				// Poll audio engine for devices
				Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(2), Scheduler.MainThread).WhileEnabled(this)
					.SelectMany(_ => _audioEngine.GetDeviceTypes())
					.Where(type => type.Name == DeviceType);

			// Take(1) sets the baseline once from the first selected devices, so the first poll
			// reports no changes.
			_audioEngine.SelectedDevices.Take(1).SelectMany(selectedInputDevice => _audioEngine.GetDeviceTypes().Where(type => type.Name == selectedInputDevice.DeviceType))
			.Do(deviceType =>
			{
				// Start out by assuming no changes since last time...
				inputDevices = deviceType.InputDevices;
				outputDevices = deviceType.OutputDevices;
			}).SelectMany(_ => deviceTypeObservable).Subscribe(deviceType =>
			{
				// Inputs and outputs are compared separately, each against its own last snapshot.
				UpdateDevices(deviceType.InputDevices, ref inputDevices, inputConnected, inputDisconnected);
				UpdateDevices(deviceType.OutputDevices, ref outputDevices, outputConnected, outputDisconnected);
			}).AddTo(this);
		}
	}

	/**
	 * Check if any of non-default audio devices changed since last polling and send out events.
	 */
	private void UpdateDevices(List<string> latest, ref List<string> previous, IObserver<string> connected, IObserver<string> disconnected)
	{
		// The check is order-sensitive: [A, B] to [B, A] counts as changed, yet Except finds
		// nothing to report, so only the snapshot is replaced. Except is set-based, so a duplicate
		// name is reported once.
		var hasChanged = !latest.SequenceEqual(previous);
		if (hasChanged)
		{
			foreach (var newDevice in latest.Except(previous)) connected.OnNext(newDevice);
			foreach (var removed in previous.Except(latest)) disconnected.OnNext(removed);
			previous = latest;
		}
	}
}
