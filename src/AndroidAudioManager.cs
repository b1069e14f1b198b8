/*
 * Turns native audio-output reports and a Java-side helper object into the platform audio
 * manager's outputs, inputs, volume and mute state. AudioOutputObserver subscribes to a native
 * stream of AudioOutputParameters structs and re-emits them on the Unity main thread. Awake splits
 * that stream into output type, volume and mute flag, each filtered with DistinctUntilChanged, and
 * sends type changes to OnOutputChanged, which maps them to port lists. Initialize builds the Java
 * object from the current Unity activity, except in the editor. OnApplicationPause pauses or
 * resumes the AudioEngine and notifies the Java side on resume, and OnDestroy disposes the Java
 * handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UniRx;
using UnityEngine;


public class AndroidAudioManager : PlatformAudioManager
{
	private class AudioOutputObserver
	{
		/// <summary>
		/// Sequential layout keeps the field order that the native side writes in, and isMuted is
		/// marshalled as a single byte rather than the default four-byte bool.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct AudioOutputParameters
		{
			public int outputType;
			public float volume;
			[MarshalAs( UnmanagedType.U1 )]
			public bool isMuted;
		}

		/// <summary>
		/// The native int outputType is cast straight to this enum, so the member order sets the
		/// numeric codes 0 to 4 and must not be changed.
		/// </summary>
		public enum OutputType
		{
			BluetoothA2dp, Speaker, WiredHeadset, WiredHeadsetWithMic, HDMI
		}
		
		private readonly Subject<AudioOutputParameters> parametersSubject = new Subject<AudioOutputParameters>();
		public IObservable<AudioOutputParameters> Parameters { get { return parametersSubject; } }
		
		public AudioOutputObserver()
		{
			// This runs when the field initializer creates the observer, so the native
			// subscription starts as soon as the manager is constructed. ObserveOnMainThread lets
			// every handler in Awake touch Unity state.
			NativeObservable.ForMarshallable<AudioOutputParameters>( AndroidAudioManager.AudioOutputParametersSubscribe )
							   .ObserveOnMainThread()
							   .Subscribe( parametersSubject );
		}
	}

	private UnityEngine.AndroidJavaObject handle;

	public string DeviceModel { get; private set; }

	public AndroidAudioManager() { }

	[PrivarenNative.PlatformExclusive( PrivarenBuildTarget.Android )]
	[DllImport( "PrivarenDSP", CharSet = CharSet.Ansi )]
	static extern NativeString.Handle DeviceId();

	[PrivarenNative.PlatformExclusive( PrivarenBuildTarget.Android )]
	[DllImport( "PrivarenDSP" )]
	static extern UIntPtr AudioOutputParametersSubscribe( NativeObservable.Callbacks callbacks );

	/// <summary>
	/// Starts at false and replays its latest value to each new subscriber of IsMuted.
	/// </summary>
	private readonly BehaviorSubject<bool> isMuted = new BehaviorSubject<bool>( false );
	public IObservable<bool> IsMuted { get { return isMuted; } }

	private AudioOutputObserver observer = new AudioOutputObserver();

	public void Initialize()
	{
		if ( PlatformDefines.Editor ) {
			/**
			 * Exclude editor because:
			 * "AndroidJavaException: java.lang.ClassNotFoundException: com.privaren.privarennative.AndroidAudioManager"
			 */
			return;
		}

		// The using blocks release the Java class and activity references once the helper has been
		// constructed; the helper is given the activity and stays alive in handle.
		using (var jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
			using (var cur = jc.GetStatic<AndroidJavaObject>("currentActivity")) {
				handle = new AndroidJavaObject("com.privaren.privarennative.AndroidAudioManager", cur);
			}
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();

		Disposable.SafeDispose( ref handle );
	}

	void Awake()
	{
		var observable = observer.Parameters;

		// AddTo(this) ends each subscription with this component, and DistinctUntilChanged means
		// that repeated reports of the same output type do not re-run OnOutputChanged.
		observable.Select(x => (AudioOutputObserver.OutputType)x.outputType)
				  .DistinctUntilChanged()
				  .Subscribe(OnOutputChanged)
				  .AddTo(this);

		observable.Select( x => x.volume )
				  .DistinctUntilChanged()
				  .Subscribe( v => {
					  this.SetProperty( v, OutputVolume, x => OutputVolume = x, RaiseOutputVolumeChanged );
				  } )
				  .AddTo(this);

		observable.Select(x => x.isMuted).DistinctUntilChanged().Subscribe(isMuted).AddTo(this);

		// DeviceModel stays null until Awake has run.
		DeviceModel = NativeString.Decode( DeviceId() );
	}

	void OnApplicationPause(bool pauseStatus)
	{
		if(pauseStatus)
		{
			AudioEngine.Instance.Pause().Subscribe();
		}
		else
		{
			// handle stays null in the editor, off Android or if Initialize was never called: then
			// there is no Java side to tell.
			if (handle != null) handle.Call("onAppResume");
			AudioEngine.Instance.Resume().Subscribe();
		}
	}

	void OnOutputChanged(AudioOutputObserver.OutputType outputType)
	{
		// Defaults to the built-in speaker and mic, which is what Speaker and any unlisted code
		// end up with.
		var input = InputPortType.BuiltInMic;
		var output = OutputPortType.BuiltInSpeaker;
		switch(outputType)
		{
		case AudioOutputObserver.OutputType.BluetoothA2dp:
			output = OutputPortType.BluetoothA2DP;
			break;
		case AudioOutputObserver.OutputType.WiredHeadset:
			output = OutputPortType.Headphones;
			break;
		case AudioOutputObserver.OutputType.WiredHeadsetWithMic:
			output = OutputPortType.Headphones;
			input = InputPortType.HeadsetMic;
			break;
		case AudioOutputObserver.OutputType.HDMI:
			output = OutputPortType.HDMI;
			break;
		}
		// && binds tighter than ||, so this checks two cases. For example, moving from Headphones
		// to BluetoothA2dp raises unplugged, while Headphones to Headphones does not.
		if (Outputs.Contains(OutputPortType.Headphones) && !(output == OutputPortType.Headphones) || Outputs.Contains(OutputPortType.HDMI) && !(output == OutputPortType.HDMI))
		{
			RaiseDeviceUnplugged();
		}
		// Each list is given a single port, the current list, a setter and a notifier.
		this.ListPossiblyChanged(new List<OutputPortType>
		{
			output
		}, Outputs, delegate(List<OutputPortType> x)
		{
			Outputs = x;
		}, delegate(List<OutputPortType> x)
		{
			RaiseOutputsChanged(x);
		});
		this.ListPossiblyChanged(new List<InputPortType>
		{
			input
		}, Inputs, delegate(List<InputPortType> x)
		{
			Inputs = x;
		}, delegate(List<InputPortType> x)
		{
			RaiseInputsChanged(x);
		});
	}
}
