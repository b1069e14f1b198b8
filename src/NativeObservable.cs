/*
 * Turns native push streams into IObservable sources. Each subscription creates an ObserverRecord
 * that takes an id in a shared static list, then hands that id and three static callback delegates
 * to the native subscribe function and keeps the handle it returns. Native calls carry the id
 * back; the static handlers look the record up, convert the data with the chosen converter and
 * forward it to the observer. Completion or error posts disposal to the main thread, which
 * destroys the native handle and frees the id.
 */
using System.Runtime.InteropServices;
using System;
using UniRx;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.ConstrainedExecution;
using AOT;

public static class NativeObservable
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void OnNextCallback(int observerId, UIntPtr dataPtr);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void OnCompletedCallback(int observerId);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void OnErrorCallback(int observerId, NativeString.Handle errorMessage);

	internal interface IObserverRecord
	{
		void OnNext(UIntPtr dataPtr);
		void OnCompleted();
		void OnError(Exception ex);
	}

	/// <summary>
	/// Passed to native subscribe functions: the id tells the shared handlers which record a call
	/// belongs to, while the delegates point at the same static methods for every subscription.
	/// </summary>
	public struct Callbacks
	{
		internal Callbacks(int observerId)
		{
			ObserverId = observerId;
			OnNext = OnNextHandler;
			OnCompleted = OnCompletedHandler;
			OnError = OnErrorHandler;
		}
		
		public readonly int ObserverId;
		public readonly OnNextCallback OnNext;
		public readonly OnCompletedCallback OnCompleted;
		public readonly OnErrorCallback OnError;
	}
	
	public static IObservable<Unit> ForUnit(Func<Callbacks, UIntPtr> nativeSubscribe)
	{
		return new NativeObservableObject<Unit>(data => Unit.Default, nativeSubscribe);
	}

	public static IObservable<T> ForMarshallable<T>(Func<Callbacks, UIntPtr> nativeSubscribe)
	{
		var dataConverter = new Func<UIntPtr, T>(dataPtr =>
		{
			// The pointer is widened through ulong and long to reach an IntPtr; an unmarshalling
			// failure is logged and default(T) is delivered instead of an error.
			try { return (T)Marshal.PtrToStructure((IntPtr)(long)(ulong)dataPtr, typeof(T)); }
			catch (Exception ex)
			{
				Log.Error("Error unmarshalling type \n{0}:\n{1}", typeof(T).Name, ex);
				return default(T);
			}
		});
		return new NativeObservableObject<T>(dataConverter, nativeSubscribe);
	}
	
	public static IObservable<T> ForNativeWrapper<T>(Func<Callbacks, UIntPtr> nativeSubscribe, Func<UIntPtr, T> dataConverter) where T: NativeWrapper
	{
		return new NativeObservableObject<T>(dataConverter, nativeSubscribe);
	}
	
	public static IObservable<T> ForJsonSerializable<T>(Func<Callbacks, UIntPtr> nativeSubscribe) where T: IJsonSerializable
	{	
		var dataConverter = new Func<UIntPtr, T>(dataPtr =>
		{
			// Decoding sits outside the try, so only JSON failures become a logged default(T); a
			// decode exception reaches OnNextHandler instead.
			var json = NativeString.Decode(dataPtr);
			try { return JsonConvert.DeserializeObject<T>(json); }
			catch (Exception ex)
			{
				Log.Error("Error deserializing native observable:\n{0}\n\nFrom string:\n{1}", ex, json);
				return default(T);
			}
		});
		return new NativeObservableObject<T>(dataConverter, nativeSubscribe);
	}

	public static IObservable<string> ForString(Func<Callbacks, UIntPtr> nativeSubscribe)
	{
		return new NativeObservableObject<string>(NativeString.Decode, nativeSubscribe);
	}

	/// <summary>
	/// Reuses the first null slot, so a freed id is handed out again; with slots [A, null, C] a new
	/// record gets id 1, while a full list of three gives id 3.
	/// </summary>
	internal static int RegisterObserver(IObserverRecord observer)
	{
		lock (observerRecords)
		{
			var index = observerRecords.FindIndex(o => o == null);
			if (index >= 0)
			{
				observerRecords[index] = observer;
				return index;
			}
			else
			{
				observerRecords.Add(observer);
				return observerRecords.Count - 1;
			}
		}
	}
	
	/// <summary>
	/// Nulls the slot rather than removing it, so the ids of other live records do not shift.
	/// </summary>
	internal static void UnregisterObserver(int id)
	{
		lock (observerRecords)
		{
			observerRecords[id] = null;
		}
	}

	internal static IObserverRecord GetObserverRecord(int id)
	{
		IObserverRecord record;
		lock (observerRecords)
			record = observerRecords[id];
		return record;
	}
	
	public static readonly YLog Log = new YLog(nameof(NativeObservable), YLog.Level.Release);

	/// <summary>
	/// Receives exceptions caught in the static handlers below, which keeps them from propagating
	/// into the native caller.
	/// </summary>
	private static readonly Subject<Exception> errorSubject = new Subject<Exception>();
	private static readonly List<IObserverRecord> observerRecords = new List<IObserverRecord>();
	
	// static used so that we can create constant function pointers for the callbacks
	[MonoPInvokeCallback(typeof(OnNextCallback))]
	private static void OnNextHandler(int observerId, UIntPtr dataPtr)
	{
		try { GetObserverRecord(observerId).OnNext(dataPtr); }
		catch (Exception ex) { errorSubject.OnNext(ex); }
	}
	
	[MonoPInvokeCallback(typeof(OnCompletedCallback))]
	private static void OnCompletedHandler(int observerId)
	{
		try { GetObserverRecord(observerId).OnCompleted(); }
		catch (Exception ex) { errorSubject.OnNext(ex); }
	}
	
	[MonoPInvokeCallback(typeof(OnErrorCallback))]
	private static void OnErrorHandler(int observerId, NativeString.Handle errorMessage)
	{
		try { GetObserverRecord(observerId).OnError(new Exception(NativeString.Decode(errorMessage))); }
		catch (Exception ex) { errorSubject.OnNext(ex); }
	}
}

// UnmarshalFunc(Native(Callbacks)) => IObservable<T>
internal class NativeObservableObject<T> : IObservable<T>
{
	internal NativeObservableObject(Func<UIntPtr, T> dataConverter, Func<NativeObservable.Callbacks, UIntPtr> nativeSubscribe)
	{
		this.dataConverter = dataConverter;
		this.nativeSubscribe = nativeSubscribe;
	}

	public IDisposable Subscribe(IObserver<T> observer)
	{
		return new ObserverRecord(this, observer);
	}

	private readonly Func<UIntPtr, T> dataConverter;
	private readonly Func<NativeObservable.Callbacks, UIntPtr> nativeSubscribe;

	private class ObserverRecord : NativeObservable.IObserverRecord, IDisposable
	{
		public ObserverRecord(NativeObservableObject<T> parent, IObserver<T> observer)
		{
			dataConverter = parent.dataConverter;
			// The id is taken before nativeSubscribe runs, so the slot already holds this record
			// if native code calls back during the subscribe call.
			id = NativeObservable.RegisterObserver(this);
			this.observer = observer;
			
			var callbacks = new NativeObservable.Callbacks(id);
			disposable = parent.nativeSubscribe(callbacks);
		}
		
		public void Dispose()
		{
			// The lock and the null check make the work run once, whether Dispose is called by the
			// subscriber or by DisposeDelayed.
			lock (disposeLock)
			{
				if (observer != null)
				{
					NativeDisposable.Destroy(disposable, false);
					NativeObservable.UnregisterObserver(id);
					observer = null;
				}
			}
		}

		void NativeObservable.IObserverRecord.OnNext(UIntPtr dataPtr)
		{
			observer.OnNext(dataConverter(dataPtr));
		}
		
		void NativeObservable.IObserverRecord.OnCompleted()
		{
			observer.OnCompleted();
			DisposeDelayed();
		}
		
		void NativeObservable.IObserverRecord.OnError(Exception ex)
		{
			observer.OnError(ex);
			DisposeDelayed();
		}

		private void DisposeDelayed()
		{
			// Disposal is posted to the main thread rather than done inside the native callback
			// that signalled the end.
			MainThreadDispatcher.Post(_ => Dispose(), null);
		}

		private readonly object disposeLock = new object();

		private readonly Func<UIntPtr, T> dataConverter;

		private readonly int id; // used to associate the function pointers with this instance
		private readonly UIntPtr disposable;

		private IObserver<T> observer;
	}
}
