/*
 * Defines JSON-serializable records of an iOS audio setup: the active input and output ports with
 * their port types, the available inputs, the reason for the change, and the latencies.
 * IosAudioSetup nests IosActivePorts and IosLatencies.
 */
using System.Collections.Generic;

public class IosAudioSetup : IJsonSerializable
{
	[Newtonsoft.Json.Shims.Preserve]
	public IosAudioSetup()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute]
	public IosActivePorts Active { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public List<string> AvailableInputs { get; set; }
	/// <summary>
	/// The change reason is stored as free text, unlike the enum used by AudioDeviceRunState.
	/// </summary>
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string ChangeReason { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public IosLatencies Latency { get; set; }
}

public class IosActivePorts : IJsonSerializable
{
	[Newtonsoft.Json.Shims.Preserve]
	public IosActivePorts()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute]
	public string Input { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public string Output { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public List<PlatformAudioManager.InputPortType> InputTypes { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public List<PlatformAudioManager.OutputPortType> OutputTypes { get; set; }
}

public class IosLatencies : IJsonSerializable
{
	[Newtonsoft.Json.Shims.Preserve]
	public IosLatencies()
	{
	}

	[Newtonsoft.Json.JsonPropertyAttribute]
	public double IOBuffer { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public double Input { get; set; }
	[Newtonsoft.Json.JsonPropertyAttribute]
	public double Output { get; set; }
}
