/*
 * iOS implementation of the platform audio manager, with entry points into native code linked into
 * the app and shared observables that describe the current IO setup. IOSetup exposes
 * BehaviorSubjects, so each subscriber immediately receives the latest value, starting from the
 * defaults given here. RenamePorts translates native port names to and from the names shown in the
 * app. Volume strings from native code are parsed and applied through the base class's
 * change-detecting SetProperty.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System;
using System.Globalization;
using UniRx;
using Zenject;

public class iosAudioManager : PlatformAudioManager 
{	
	#region native ios code
	/// <summary>
	/// "__Internal" binds to functions statically linked into the iOS build rather than to a
	/// separate library.
	/// </summary>
	[DllImport("__Internal")]
	private static extern UIntPtr AudioSessionManagerInit(string pointerToTarget);
	
	[DllImport("__Internal")]
	private static extern void AudioSessionManagerDestroy(UIntPtr audioSessionManagerPtr);
	
	[DllImport("__Internal")]
	private static extern UIntPtr iOSAudioSessionSetCurrentRouteInput(String inputName, UIntPtr audioSessionManagerPtr, NativeObservable.Callbacks callbacks);

	[DllImport("__Internal")]
	private static extern UIntPtr iOSAudioSessionIOSetupSubscribe(NativeObservable.Callbacks callbacks);
#endregion

	public static class IOSetup
	{
		public static readonly IObservable<string> Input = new BehaviorSubject<string>("IOS Audio");
		public static readonly IObservable<string> Output = new BehaviorSubject<string>("IOS Audio");
		public static readonly IObservable<List<InputPortType>> InputDevices = new BehaviorSubject<List<InputPortType>>(new List<InputPortType>());
		public static readonly IObservable<List<OutputPortType>> OutputDevices = new BehaviorSubject<List<OutputPortType>>(new List<OutputPortType>());
		public static readonly IObservable<List<string>> AvailableInputs = new BehaviorSubject<List<string>>(new List<string>() { "IOS Audio" });
		public static readonly IObservable<string> ChangeReason = new BehaviorSubject<string>(string.Empty);
		public static readonly IObservable<double> IOBuffer = new BehaviorSubject<double>(0);
		public static readonly IObservable<double> InputLatency = new BehaviorSubject<double>(0);
		public static readonly IObservable<double> OutputLatency = new BehaviorSubject<double>(0);
		public static readonly IObservable<double> RoundTripLatency = new BehaviorSubject<double>(0);
	}

	public event Action<double> PlatformRoundTripLatencyChanged;
	public double InputLatency { get; private set; }
	public double OutputLatency { get; private set; }
	public string CurrentInput { get; private set; }
	public List<string> AvailableInputs { get; private set; }

	// iOS unfortunately has their own names for the native ports. We will sanitize and use our own names in the app
	private static readonly Dictionary<string, string> RenamePorts = new Dictionary<string, string>
	{
		{ "Headset Microphone", "Headset or iRig" }
	};

	public override void Start()
	{
		base.Start();
	}

	private void OutputVolumePossiblyChanged(string value)
	{
		// Parsed with the invariant culture, so a value like "0.5" reads the same whatever the
		// device locale. OutputVolumeChanged fires only if the value differs from the stored one.
		var tmp = double.Parse(value, CultureInfo.InvariantCulture);
		SetProperty(tmp, OutputVolume, _ => OutputVolume = _, RaiseOutputVolumeChanged);
	}

	/// <summary>
	/// Reverse lookup that returns the native name whose app name matches, so "Headset or iRig"
	/// gives "Headset Microphone"; names without an entry come back unchanged.
	/// </summary>
	public static string RenamePortAppToNative(string appName)
	{
		return RenamePorts.Where(kv => kv.Value == appName).Select(kv => kv.Key).DefaultIfEmpty(appName).First();
	}
	
	/// <summary>
	/// Names without an entry are returned unchanged.
	/// </summary>
	public static string RenamePortNativeToApp(string nativeName)
	{
		string appName;

		return RenamePorts.TryGetValue(nativeName, out appName) ? appName : nativeName;
	}
	
	public IObservable<Unit>  TryChangeAudioInput(string sessionInput)
	{
		return Observable.Return(Unit.Default);
	}
}
