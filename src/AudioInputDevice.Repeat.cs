/*
 * Shows the name of the current audio input in a text field and refreshes it whenever the MIDI
 * preference emits.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AudioInputDevice : MonoBehaviour
{
	public Text InputDevice;

	/// Returns the port name of the first port in the paramter. Then the port name
	/// is returned in human readable form.
	public static string FirstInputPortName(System.Collections.Generic.List<PlatformAudioManager.InputPortType> inputArray)
	{
		// A null or empty list maps to Unknown; otherwise only the first port is named.
		switch (inputArray == null || inputArray.Count == 0 ? PlatformAudioManager.InputPortType.Unknown : inputArray[0])
		{
			case PlatformAudioManager.InputPortType.BuiltInMicrophone:
				return "Built-in microphone";
			case PlatformAudioManager.InputPortType.Headset:
				return "Headset or iRig";
			case PlatformAudioManager.InputPortType.Usb:
				return "USB input";
			case PlatformAudioManager.InputPortType.Bluetooth:
				return "Bluetooth";
			case PlatformAudioManager.InputPortType.CarAudio:
				return "Car audio";
			case PlatformAudioManager.InputPortType.LineIn:
				return "Line in";
			default:
				return "Unknown";
		}
	}

	/// <summary>
	/// Called through Zenject injection. It returns early, with no subscription, if no text field
	/// is assigned.
	/// </summary>
	[Inject]
	private void Initialize(IPreferencesStore store)
	{
		if (InputDevice == null) return;

		var platformAudio = SingletonBehaviour<PlatformAudioManager>.Instance;

		store.MidiEnabled.Select(midi =>
		{
			if (midi)
			{
				return "MIDI";
			}
			if (PlatformDefines.Android)
			{
				return FirstInputPortName(platformAudio.Inputs);
			}
			if (PlatformDefines.IOS)
			{
				return "iOS simulator";
			}
			if (AudioEngine.Instance != null)
			{
				return AudioEngine.Instance.SelectedInputDevice();
			}
			return "No audio input";
		}).SubscribeToText(InputDevice).AddTo(this);
	}
}
