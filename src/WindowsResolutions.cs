/*
 * Reports window size changes on standalone builds as previous/current pairs by polling the screen
 * size every half second. Other platforms get a stream that never emits.
 */
using System;
using UniRx;
using UnityEngine;


public static class WindowsResolutions
{
	public struct ResolutionChange
	{
		public readonly Vector2 Current;
		public readonly Vector2 Previous;

		public ResolutionChange(Vector2 previous, Vector2 current)
		{
			Current = current;
			Previous = previous;
		}
	}


	public static IObservable<ResolutionChange> ResolutionChanged {
		get
		{
			if (PlatformDefines.Standalone == false)
				return Observable.Never<ResolutionChange>();

			return _resolutionChanged;
		}
	}

	/// <summary>
	/// Buffer(2, 1) pairs each distinct size with the one before it, so the first event comes only
	/// after the first real change. Publish with RefCount shares one timer among all subscribers.
	/// </summary>
	private static readonly IObservable<ResolutionChange> _resolutionChanged =
		Observable
			.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(0.5f))
			.ThrottleFrame(0, FrameCountType.EndOfFrame)
			.Select(_ => new Vector2(Screen.width, Screen.height))
			.DistinctUntilChanged()
			.Buffer(2, 1)
			.Select(res => new ResolutionChange(res[0], res[1]))
			.Publish()
			.RefCount();
}
