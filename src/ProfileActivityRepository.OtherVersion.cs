#region Using Directives

using System;
using System.Collections.Generic;

using BestHTTP;

using Newtonsoft.Json;

using UniRx;

using UnityEngine;

using Privaren.Networking;

#endregion

/// <summary>
/// Caches the profile activity in one shared AsyncSubject for all callers.
/// </summary>
public static class ProfileActivityRepository
{

#region Private Constants

	private static readonly YLog Log = new YLog("ProfileActivityRepository", YLog.Level.Info);

#endregion

#region Private Variables

	/// <summary>
	/// AsyncSubject emits only its last value, on completion, so late subscribers replay the cached
	/// result.
	/// </summary>
	private static AsyncSubject<ProfileActivityData> data = new AsyncSubject<ProfileActivityData>();

#endregion


#region Public Methods

	public static IObservable<ProfileActivityData> GetActivity(bool shouldBeCachedOne = false)
	{
		// First... check the cache.
		if (data.IsCompleted)
		{
			// An expired cache is dropped, and the call recurses to refetch.
			if (data.Value.HasExpired)
			{
				Reset();

				return GetActivity(shouldBeCachedOne);
			}
			
			return Observable.Return(data.Value);
		}

		// Cache-only callers get an error instead of starting a request, even while a request is
		// in flight.
		if (shouldBeCachedOne)
		{
			// There's no reason to make a request if the data isn't fresh.
			return Observable.Throw<ProfileActivityData>(new Exception("[ProfileActivityRepository] There's no activity cache available (shouldBeCachedOne=true)."));
		}

		// If no warm cache, we request from the server...
		HTTP.RequestJson<ProfileActivityData>(new UrlBuilder(ServerEnvironment.ApiAddress, "/profile/activity")).Select(response => response.Data).DoOnError(OnHttpError).Subscribe(data);
		return data.AsObservable();
	}

	/// <param name="additionalPaginations">Use greater than zero to get more history.</param>
	public static IObservable<ProfileActivityData.ActivityHistory> GetHistory(int additionalPaginations = 16)
	{
		// Fetches the additionalPaginations weeks before the first loaded week. Example: the
		// default 16 asks for start_date 112 days before the first week's date, up to that date.
		return GetActivity().ContinueWith(profile =>
		{
			if (!ProfileActivityData.HasMoreHistory)
			{
				// We reached the end of the history. Return a null object...
				return Observable.Return(ProfileActivityData.ActivityHistory.Empty);
			}

			var firstWeek = profile.FirstWeek;
			return HTTP.RequestJson<ProfileActivityData.ActivityHistory>(new UrlBuilder(ServerEnvironment.ApiAddress, "/profile/activity/history",
				                                                      new Dictionary<string, object>
				                                                      {
					                                                      { "start_date", firstWeek.Date.AddDays(-7 * additionalPaginations).ToString("yyyy-MM-dd") },
					                                                      { "end_date", firstWeek.Date.ToString("yyyy-MM-dd") },
				                                                      }))
										  .Select(response =>
											                  {
																		 // Runs before the Do below prepends the weeks, so it
																		 // sees the first week as it was when the request
																		 // began.
																		 response.Data.SetIndexRange(profile.FirstWeek.Date);
																		 return response.Data;
											                  })
										  .DoOnError(error => Log.Warning("Failed to retrieve history due to: {0}", error.Message))
										  .Do(profile.PrependWeeklyActivity);
		});
	}

	public static IObservable<ProfileActivityData.GoalActivity> GetTodaysActivity(bool shouldBeCachedOne = false)
	{
		return GetActivity(shouldBeCachedOne).Select(profile => profile.TodayActivity.GetActivity(TargetGoalType.DailyGoalType));
	}

	public static void UpdateTodaysActivity(ScoreComponentType scoreType, int scoreAmount)
	{
		UpdateTodaysActivity(new Tuple<ScoreComponentType, int>(scoreType, scoreAmount));
	}

	/// <summary>
	/// Scores are applied once activity is available. If the fetch fails, only a warning is logged
	/// and the scores are dropped.
	/// </summary>
	public static void UpdateTodaysActivity(params Tuple<ScoreComponentType, int>[] scores)
	{
		GetActivity().Subscribe(profile =>
		                        profile.UpdateActivity(scores),
		                        error => Log.Warning("Error while updating the profile activity: {0}.", error.Message));
	}

	/// <summary>
	/// Later GetActivity calls start from an empty cache.
	/// </summary>
	public static void Reset()
	{
		data.Dispose();
		data = new AsyncSubject<ProfileActivityData>();
	}

#endregion

#region Private Methods

	private static void OnHttpError(Exception error)
	{
		// The failed subject still receives the error; later calls start from a fresh one.
		data = new AsyncSubject<ProfileActivityData>();
	}

#endregion
}
