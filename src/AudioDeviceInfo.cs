/*
 * Defines JSON-serializable records of audio devices: a device's run state with the reason for its
 * last change, each device type with its available input and output devices, and one device's
 * channel names and buffer sizes. AudioDeviceRunState.Channels holds indices into
 * AudioDeviceInfo.Inputs, which FirstSelectedInputChannelName resolves to a name.
 */
using System.Collections.Generic;

public class AudioDeviceRunState : IJsonSerializable
{
	public enum StateChangeReason
	{
		Initial,              // State before device initialized
		InitiatedByDriver,    // Audio driver initiated a change e.g. system gained or dropped audio session control
		DeviceRemoved,        // Device was removed
		Manual,               // Manual change
		Watchdog              // Watchdog reset engine
	}

	/// <summary>
	/// Marks the parameterless constructor to be preserved for Newtonsoft.Json deserialization.
	/// </summary>
	[Newtonsoft.Json.Shims.Preserve]
	public AudioDeviceRunState()
	{
	}

	/// <summary>
	/// Why the run state last changed, one of the reasons listed above.
	/// </summary>
	[Newtonsoft.Json.JsonPropertyAttribute]
	public StateChangeReason ChangeReason { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public bool Running { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public double SampleRate { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public int[] Channels { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public int BufferSize { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public int Latency { get; set; }

	public string FirstSelectedInputChannelName(AudioDeviceInfo info)
	{
		// Returns null when no channel is selected or the first index lies outside Inputs, e.g.
		// Channels [3] with two inputs.
		if (Channels.Length == 0 || Channels[0] >= info.Inputs.Length)
		{
			return null;
		}
		return info.Inputs[Channels[0]];
	}
}

public class AudioDeviceTypeInfo : IJsonSerializable
{
	[Newtonsoft.Json.Shims.Preserve]
	public AudioDeviceTypeInfo()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute]
	public string Name { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public List<string> InputDevices { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public List<string> OutputDevices { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string DefaultInputDevice { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string DefaultOutputDevice { get; set; }
}

public class AudioDeviceInfo : IJsonSerializable
{
	[Newtonsoft.Json.Shims.Preserve]
	public AudioDeviceInfo()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute]
	public string DeviceType { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string InputDevice { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string OutputDevice { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string[] Inputs { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string[] Outputs { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public int[] BufferSizes { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public int DefaultBufferSize { get; set; }
}
