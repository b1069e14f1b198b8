using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using System.Linq;
using System.Runtime.ConstrainedExecution;

/// <summary>
/// Deriving from CriticalFinalizerObject makes the runtime run this finalizer after ordinary ones,
/// so native resources are released last.
/// </summary>
public abstract class NativeWrapper : CriticalFinalizerObject, IDisposable
{
	public UIntPtr NativeHandle
	{
		get
		{
			if (handlePtr == UIntPtr.Zero)
				throw new ObjectDisposedException(String.Format($"{GetType().Name} already disposed!"));
			return handlePtr;
		}
	}
	
	protected NativeWrapper(UIntPtr handlePtr, params GCHandle[] gcHandles)
	{
		if (handlePtr == UIntPtr.Zero)
			throw new InvalidOperationException(String.Format($"Trying to initialize {GetType().Name} from zero native handle!"));
		this.handlePtr = handlePtr;
		// GC handles keep managed objects alive as long as native code may refer to them, until
		// disposal frees them.
		gcHandlesToClean = new List<GCHandle>(gcHandles);
	}
	
	~NativeWrapper()
	{
		Dispose(false);
	}
	
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	
	protected virtual void ManagedDispose() {}
	protected abstract void NativeDispose();

	protected void PostponeGC(object obj)
	{
		gcHandlesToClean.Add(GCHandle.Alloc(obj));
	}

	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Managed members are touched only on explicit Dispose, never from the finalizer.
			ManagedDispose();
		}
		
		// A zero handle marks the object as disposed, so native disposal runs at most once.
		if (handlePtr != UIntPtr.Zero)
		{
			NativeDispose();
			
			foreach (var handle in gcHandlesToClean)
			{
				if (handle.IsAllocated)
				{
					var disposableObj = handle.Target as IDisposable;
					// Held objects are disposed only on explicit Dispose; the finalizer just frees
					// the handles.
					if (disposableObj != null && disposing)
						disposableObj.Dispose();
				
					handle.Free();
				}
			}

			gcHandlesToClean.Clear();
			handlePtr = UIntPtr.Zero;
		}
	}

	/// <summary>
	/// Negative values wrap to huge sizes when cast to ulong.
	/// </summary>
	/// <summary>
	/// Called once at app start, before any wrapper is made: native code calls back on worker
	/// threads, which need the main thread's dispatcher (and on Android their registration).
	/// </summary>
	public static void Init() { JNIRegisteredThread.Initialize(); }

	public static UIntPtr ToSizeT(int x) { return new UIntPtr((ulong)x); }
	public static UIntPtr ToSizeT(long x) { return new UIntPtr((ulong)x); }
	
	private UIntPtr handlePtr = UIntPtr.Zero;
	private List<GCHandle> gcHandlesToClean;
}
