
/*
 * Wraps a native MIDI consumer handle and drains it once per tick. MidiInputConsumer creates the
 * native consumer in its constructor and destroys it in NativeDispose; Pop fills a managed array
 * starting at offset zero. MidiInputFeeder pops batches until none are left and republishes each
 * event through both the observable and the event. It sets HasReceivedNoteOns once any event has a
 * positive velocity.
 */
using System;
using System.Runtime.InteropServices;
using UniRx;
using UnityEngine;
using Zenject;

public class MidiInputConsumer : NativeWrapper
{
	[DllImport("PrivarenDSP")]
	unsafe static extern UIntPtr MidiConsumerInit();

	[DllImport("PrivarenDSP")]
	unsafe static extern void MidiConsumerDestroy( UIntPtr handle );

	[DllImport("PrivarenDSP")]
	unsafe static extern int MidiConsumerPop( UIntPtr handle, [Out] NativeMidiEvent[] events, UIntPtr eventsOff, UIntPtr eventsLen );

	public MidiInputConsumer() :
		base( MidiConsumerInit() )
	{ }

	public int Pop( NativeMidiEvent[] events )
	{
		// The whole array, from offset zero, is offered to the native side, and the return value
		// is how many events were written.
		return MidiConsumerPop( NativeHandle, events, UIntPtr.Zero, ToSizeT( events.Length ) );
	}

	protected override void NativeDispose()
	{
		MidiConsumerDestroy( NativeHandle );
	}
}


public class MidiInputFeeder : LegacySingleton<MidiInputFeeder>, IDisposable, ITickable
{
	private MidiInputConsumer midiConsumer;
	/// <summary>
	/// A fixed eight-slot buffer is reused on every pop. A larger backlog just takes more passes of
	/// the loop.
	/// </summary>
	private readonly NativeMidiEvent[] midiEvents = new NativeMidiEvent[8];
	private readonly Subject<NativeMidiEvent> midiEventSubject = new Subject<NativeMidiEvent>();

	[ModestTree.Util.Preserve]
	public MidiInputFeeder()
	{
		midiConsumer = new MidiInputConsumer();
	}

	public IObservable<NativeMidiEvent> MidiEvent { get { return midiEventSubject; } }

	/// <summary>The same events as MidiEvent, for listeners that attach a handler.</summary>
	public event Action<NativeMidiEvent> NewMidiEvent;

	public bool HasReceivedNoteOns { get; private set; }

	public override void Dispose()
	{
		base.Dispose();
		Disposable.SafeDispose( ref midiConsumer );
	}

	public void Tick()
	{
		// The loop repeats until the native side reports zero, so every queued event is delivered
		// in the same Tick, subscribers before event handlers.
		while ( true )
		{
			var eventCount = midiConsumer.Pop( this.midiEvents );
			if ( eventCount == 0 )
				break;

			for ( var i = 0; i < eventCount; i++ )
			{
				var midiEvent = this.midiEvents[i];
				
				if ( midiEvent.Velocity > 0 )
					HasReceivedNoteOns = true;
				
				this.midiEventSubject.OnNext( midiEvent );
				if ( NewMidiEvent != null )
					NewMidiEvent( midiEvent );
			}
		}
	}
}
