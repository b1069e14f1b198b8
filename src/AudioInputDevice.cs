/*
 * Shows the current audio input source in a UI Text. On injection it subscribes to the
 * MIDI-enabled stream and turns each value into a label. The label is MIDI when enabled, and
 * otherwise a port name on Android, a fixed simulator label on iOS, or the audio engine's selected
 * device elsewhere. The subscription is tied to this component's lifetime.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Script to fetch and display audio input port
/// </summary>
public class AudioInputDevice : MonoBehaviour
{
	public Text InputDevice;

	/// <summary>
	/// Translates the first input port to a human readable string
	/// </summary>
	public static string FirstInputPortName(List<PlatformAudioManager.InputPortType> ports)
	{
		// A null or empty list falls back to Unknown, which yields "Unknown" like any port type
		// not matched below.
		var firstPort = ports != null && ports.Count > 0 ? ports[0] : PlatformAudioManager.InputPortType.Unknown;

		switch (firstPort)
		{
			case PlatformAudioManager.InputPortType.BuiltInMic:
				return "Built-in microphone";
			case PlatformAudioManager.InputPortType.HeadsetMic:
				return "Headset or iRig";
			case PlatformAudioManager.InputPortType.USBAudio:
				return "USB input";
			case PlatformAudioManager.InputPortType.BluetoothHFP:
				return "Bluetooth";
			case PlatformAudioManager.InputPortType.CarAudio:
				return "Car audio";
			case PlatformAudioManager.InputPortType.LineIn:
				return "Line in";
		}

		return "Unknown";
	}

	[Inject]
	void Initialize(MidiFeaturesService settings)
	{
		// With no Text assigned there is nothing to bind, so no subscription is made.
		if (InputDevice == null)
		{
			return;
		}

		var platformAudioManager = SingletonBehaviour<PlatformAudioManager>.Instance;

		settings.MidiEnabled
			.Select(enabled =>
					{
						if (enabled)
						{
							return "MIDI";
						}

						if (PlatformDefines.Android)
						{
							// The port list is read each time the MIDI flag emits, not once at
							// injection.
							return FirstInputPortName(platformAudioManager.Inputs);
						}

						if (PlatformDefines.IOS)
						{
							return "iOS simulator";
						}

						// If there is no audio engine instance, the fixed fallback text is shown.
						return AudioEngine.Instance != null ? AudioEngine.Instance.SelectedInputDevice() : "No audio input";
					}
			)
			.SubscribeToText(InputDevice)
			.AddTo(this);
	}
}
