/*
 * Exposes connected MIDI devices from a native observer as UniRx streams. ReactiveDeviceList
 * creates the native instance in its base constructor and subscribes to native callbacks. Each
 * callback is a struct of three native string-list handles; it is converted to managed lists and
 * moved to the main thread. The full list is replayed to late subscribers, while added and removed
 * changes are sent only when non-empty. Disposing the manager disposes the list, which ends the
 * subscription and destroys the native instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UniRx;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class MidiDeviceManager : IDisposable {

	[DllImport("PrivarenDSP")]
	private static extern bool DeviceSupportsMidi();
	[DllImport("PrivarenDSP")]
	private static extern UIntPtr MidiDeviceObserverInit();
	[DllImport("PrivarenDSP")]
	private static extern void MidiDeviceObserverDestroy(UIntPtr instance);
	[DllImport("PrivarenDSP")]
	private static extern UIntPtr MidiDeviceObserverSubscribe(UIntPtr instance, NativeObservable.Callbacks callbacks);

	/// <summary>
	/// Created with the manager, so the native observer starts as soon as the manager is
	/// constructed.
	/// </summary>
	private ReactiveDeviceList _deviceList = new ReactiveDeviceList();

	public MidiDeviceManager() {
	}

	public void Dispose() {
		Disposable.SafeDispose(ref _deviceList);
	}

	public static bool SupportsMidi {
		get {
			return DeviceSupportsMidi();
		}
	}

	public IObservable<List<string>> Devices {
		get { return _deviceList.Devices; }
	}

	public IObservable<List<string>> DevicesAdded {
		get { return _deviceList.DevicesAdded; }
	}

	public IObservable<List<string>> DevicesRemoved {
		get { return _deviceList.DevicesRemoved; }
	}

	class ReactiveDeviceList : NativeWrapper {

		private IDisposable _refreshSubscription;
		/// <summary>
		/// Replays only the latest snapshot. Devices also replays one value, so a late subscriber
		/// gets the current list, while DevicesAdded and DevicesRemoved, as plain Subjects, give
		/// late subscribers only later changes.
		/// </summary>
		private readonly ReplaySubject<DevicesInfo> _values = new ReplaySubject<DevicesInfo>(1);
		public readonly ReplaySubject<List<string>> Devices = new ReplaySubject<List<string>>(1);
		public readonly Subject<List<string>> DevicesAdded = new Subject<List<string>>();
		public readonly Subject<List<string>> DevicesRemoved = new Subject<List<string>>();

		public ReactiveDeviceList()
			: base(MidiDeviceObserverInit()) {

			// NativeHandle is already set by the base constructor, which runs before this body.
			_refreshSubscription = NativeObservable.ForMarshallable<Marshallable>(callbacks => MidiDeviceObserverSubscribe(NativeHandle, callbacks))
				.Select(x => new DevicesInfo(x))
				.ObserveOnMainThread()
				.Subscribe(_values);

			// Get device names from the info
			_values.Select(info => info.Devices).Subscribe(Devices);

			// Only notify when devices were actually added or removed
			_values.Select(info => info.Added).Where(added => added.Count > 0).Subscribe(DevicesAdded);
			// A callback where nothing was removed emits no empty list on DevicesRemoved.
			_values.Select(info => info.Removed).Where(removed => removed.Count > 0).Subscribe(DevicesRemoved);
		}

		protected override void NativeDispose() {
			MidiDeviceObserverDestroy(NativeHandle);
		}

		protected override void ManagedDispose() {
			Disposable.SafeDispose(ref _refreshSubscription);
		}

		class DevicesInfo {
			public readonly List<string> Devices;
			public readonly List<string> Added;
			public readonly List<string> Removed;


			/// <summary>
			/// Each of the three native handles is turned into its own managed string list.
			/// </summary>
			public DevicesInfo(ReactiveDeviceList.Marshallable nativeStruct) {
				Devices = NativeStringList.FromHandle(nativeStruct.Devices);
				Added = NativeStringList.FromHandle(nativeStruct.Added);
				Removed = NativeStringList.FromHandle(nativeStruct.Removed);
			}
		}

		/// <summary>
		/// Sequential layout keeps the field order Devices, Added, Removed, matching the three
		/// handles that arrive in the native callback.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct Marshallable {
			public UIntPtr Devices;
			public UIntPtr Added;
			public UIntPtr Removed;
		}
	}
}
