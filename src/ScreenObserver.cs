/*
 * Reports screen resolution changes on standalone builds; other platforms get an observable that
 * never emits. One shared pipeline polls screen size every half second at end of frame and drops
 * repeats.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class ScreenObserver
{
	public static IObservable<ChangedVector2> ResolutionChanged
	{
		get { return PlatformDefines.Standalone ? resolutionChanged : Observable.Never<ChangedVector2>(); }
	}

	/// <summary>
	/// Publish and RefCount share one timer among all subscribers, stopping it once the last
	/// unsubscribes.
	/// </summary>
	private static readonly IObservable<ChangedVector2> resolutionChanged = (
			Observable.Timer(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.5))
			     .ThrottleFrame(0, FrameCountType.EndOfFrame)
			     .Select(GetScreenSize)
			     .DistinctUntilChanged()
			     .Buffer(2, 1)
			     .Select(ToChange)
		)
		.Publish()
		.RefCount();

	private static Vector2 GetScreenSize(long tick)
	{
		return new Vector2(Screen.width, Screen.height);
	}

	/// <summary>
	/// Buffer(2, 1) yields overlapping pairs, e.g. sizes A, B, C give [A, B] then [B, C], so
	/// sizes[0] is the previous size.
	/// </summary>
	private static ChangedVector2 ToChange(IList<Vector2> sizes)
	{
		return new ChangedVector2(sizes[0], sizes[1]);
	}

	public struct ChangedVector2
	{
		public readonly Vector2 Current;
		public readonly Vector2 Previous;

		public ChangedVector2(Vector2 previous, Vector2 current)
		{
			Previous = previous;
			Current = current;
		}
	}
}
