namespace Privaren.Extensions
{
	using System;
	using System.Linq;
	using UniRx;
	using UnityEngine;
	using Privaren.Gameplay;

	/// <summary>
	/// Extension methods that we have built ourselves
	/// </summary>
	public static class PrivarenObservableExtensions
	{
		/// <summary>
		/// Throttles and only passes through the throttle value if it matches the filter.
        /// For example Throttle(202ms).Where(x => x == State.PlayingSong) would only pass through the PlayingSong state if it's been active for at least 202ms.
		/// This is useful when chaining throttle to make sure that the returned state is the same as when the throttle expires.
		/// </summary>
		public static IObservable<PlaybackState> ThrottleFilter(this IBackingTrackStateProvider playbackManager, PlaybackState filter, TimeSpan timespan)
		{
            // Throttle emits only the last state after a quiet period, so the filter checks the
            // state that was still current when the wait expired, not one that merely passed
            // through.
            return playbackManager.PlaybackStates.Throttle(timespan).Where(state => state == filter);
		}
	}
}
