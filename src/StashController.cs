/*
 * Forwards stash state and elapsed time to three observers that the caller supplies. The stashed
 * flag always goes to both stash observers together.
 */
using UniRx;
using System;

public class StashController
{
	private readonly UniRx.IObserver<TimeSpan> elapsedTimeObserver;
	private readonly UniRx.IObserver<bool> stashedObserver;
	private readonly UniRx.IObserver<bool> secondaryStashedObserver;

	public StashController(UniRx.IObserver<bool> stashedObserver, UniRx.IObserver<TimeSpan> elapsedTimeObserver, UniRx.IObserver<bool> secondaryStashedObserver)
	{
		this.stashedObserver = stashedObserver;
		this.elapsedTimeObserver = elapsedTimeObserver;
		this.secondaryStashedObserver = secondaryStashedObserver;
	}

	public void SetStashed(bool stashed)
	{
		// The primary observer is notified before the secondary one.
		stashedObserver.OnNext(stashed);
		secondaryStashedObserver.OnNext(stashed);
	}

	public void SetElapsedTime(TimeSpan elapsedTime)
	{
		elapsedTimeObserver.OnNext(elapsedTime);
	}

	public void Clear()
	{
		// Clear resets the elapsed time to zero before emitting the unstashed flag.
		elapsedTimeObserver.OnNext(TimeSpan.Zero);
		SetStashed(false);
	}
}
