/*
 * Exposes the native audio engine's feedback detection as an observable: subscriptions register
 * with the engine through SubscribeToNative, events are moved to the main thread, and Where reads
 * Enabled at each event so events are dropped while it is false.
 */
using System;
using System.Runtime.InteropServices;
using UniRx;

public class FeedbackDetector
{
	public readonly IObservable<Unit> FeedbackDetected;

	public FeedbackDetector()
	{
		FeedbackDetected = NativeObservable.ForUnit(SubscribeToNative).ObserveOnMainThread().Where((_) => Enabled);
	}

	public bool Enabled { get; set; }

	static UIntPtr SubscribeToNative(NativeObservable.Callbacks instance)
	{
		return AudioEngineFeedbackDetectorSubscribe(AudioEngine.Instance.NativeHandle, instance);
	}

	[DllImport("PrivarenDSP", EntryPoint = "AudioEngineFeedbackDetectorSubscribe")]
	private static extern UIntPtr AudioEngineFeedbackDetectorSubscribe(UIntPtr engine, NativeObservable.Callbacks instance);
}
