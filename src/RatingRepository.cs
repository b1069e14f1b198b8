using BestHTTP;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RatingRepository
{
	/// <summary>
	/// Single global timespan for when to refresh ratings.
	/// </summary>
	private static readonly TimeSpan RetryThreshold = TimeSpan.FromSeconds(5);

	/// <summary>
	/// Stores ratings per rateable type (e.g. Song, Video, LearningPath) and rateableId.
	/// </summary>
	private static Dictionary<RateableType, Dictionary<string, Rating>> ratings;

	/// <summary>
	/// Stores ratings per rateable type (e.g. DailyPractice), where each type can have only one global rating.
	/// </summary>
	private static Dictionary<RateableType, Rating> singleRatings;

	public static void Initialize()
	{
		ratings = new Dictionary<RateableType, Dictionary<string, Rating>>();
		singleRatings = new Dictionary<RateableType, Rating>();

		// Every enum value gets an empty dictionary, so GetRatings returns non-null for each type
		// even before the fetch completes.
		foreach (var type in Enum.GetValues(typeof(RateableType)).Cast<RateableType>())
		{
			ratings.Add(type, new Dictionary<string, Rating>());
		}

		// Unsubscribing first keeps repeated Initialize calls from registering the handler twice
		// and fetching twice.
		ProfileManager.OnProfileLoadedFirstTime -= OnProfileLoadedFirstTime;
		ProfileManager.OnProfileLoadedFirstTime += OnProfileLoadedFirstTime;
	}

	public static void Rate(IRateable model, int value, int[] options = null, string comment = null)
	{
		ApiRequest request;
		if (string.IsNullOrEmpty(model.RateableId))
		{
			// Models without an id post to the type-only route.
			request = new ApiRequest("/ratings/{type}", HTTPMethods.Post);
		}
		else
		{
			request = new ApiRequest("/ratings/{type}/{id}", HTTPMethods.Post);
			request.AddUrlSegment("id", model.RateableId);
		}

		request.AddUrlSegment("type", model.GetRateableType().ToApiString());

		request.AddParameter("rating", value);

		if (options != null)
			request.AddParameter("options", options);

		if (!string.IsNullOrEmpty(comment))
			request.AddParameter("comment", comment);

		request.Execute<Data>(response =>
		{
			// A failed post is not retried, and the local cache and metadata stay unchanged.
			if (!response.IsSuccess)
			{
				Debug.LogErrorFormat("[RatingRepository] Failed to post rating: {0}", response);
				return;
			}

			// Server aggregates update the model's reactive metadata before the user's own value
			// is cached.
			model.MetaData.AverageRating.Value = response.Data.AvgRating;
			model.MetaData.RatingsCount.Value = response.Data.RatingsCount;

			StoreRating(model, value);
		});
	}

	public static int GetRating(IRateable page)
	{
		Rating rating;

		var type = page.GetRateableType();

		// Some rateables don't have an ID and they have a single global value.
		if (type.IsSingleRating())
		{
			// 0 means "not rated" for both kinds of type.
			return singleRatings.TryGetValue(type, out rating) && rating != null ? rating.Value : 0;
		}

		return GetRatings(type).TryGetValue(page.RateableId, out rating) ? rating.Value : 0;
	}

	public static Dictionary<string, Rating> GetRatings(RateableType ratableType)
	{
		return ratings.ContainsKey(ratableType) ? ratings[ratableType] : null;
	}

	/// <summary>
	/// Retrieves a rating for a single value that has no id and only exists once on the server.
	/// </summary>
	public static Rating GetRatingForSingleRatingType(RateableType type)
	{
		Rating rating;
		// The fetch may store null here when the server list is empty, so null is treated the same
		// as missing.
		if (!singleRatings.TryGetValue(type, out rating) || rating == null)
		{
			rating = new Rating();
			singleRatings[type] = rating;
		}

		return rating;
	}

	/// <summary>
	/// Obtains known ratings from Privaren server. Call after Profile Initialization.
	/// </summary>
	private static void OnProfileLoadedFirstTime(Profile _)
	{
		FetchRatings();
	}

	/// <summary>
	/// Stores a rating of a newly rated object.
	/// </summary>
	private static void StoreRating(IRateable model, int value)
	{
		var type = model.GetRateableType();

		// Some rateables don't have an ID and they have a single global value.
		if (type.IsSingleRating())
		{
			GetRatingForSingleRatingType(type).Value = value;
		}
		else
		{
			var dict = GetRatingsDictionary(model);
			if (dict != null)
				dict[model.RateableId] = new Rating(model.RateableId, value);
		}
	}

	/// <summary>
	/// Gets ratings from Privaren server and stores them.
	/// </summary>
	private static void FetchRatings()
	{
		var request = new ApiRequest("/ratings", HTTPMethods.Get);
		request.Execute<RatingsResponse>(RequestDone);
	}

	private static void RequestDone(ApiResponse<RatingsResponse> response)
	{
		if (response.IsSuccess)
		{
			foreach (var item in response.Data.Ratings)
			{
				var type = item.Key.ToRateableType();

				if (!type.IsSingleRating())
				{
					// A fetched list replaces the whole cache for that type. Duplicate ids in the
					// list make ToDictionary throw.
					ratings[type] = item.Value.ToDictionary(r => r.RateableId);
				}
				else
				{
					// Only the first entry is kept for single-rating types.
					singleRatings[type] = item.Value.FirstOrDefault();
				}
			}
		}

		else
		{
			Debug.LogErrorFormat("[RatingRepository] Failed to fetch user ratings: {0}, retrying in {1} secs.", response, RetryThreshold.TotalSeconds);
			// The fetch retries every 5 seconds with no attempt limit until it succeeds.
			CoroutineRunner.Instance.WaitForSecondsAndExecute((float)RetryThreshold.TotalSeconds, FetchRatings);
		}
	}

	/// <summary>
	/// Gets dictionary for the given model.
	/// </summary>
	private static Dictionary<string, Rating> GetRatingsDictionary(IRateable model)
	{
		var type = model.GetRateableType();
		if (!ratings.ContainsKey(type))
			throw new NotImplementedException(string.Format(
				"[RatingRepository] Ratings for rateable type '{0}' are not supported.", type));

		return ratings[type];
	}

	public class Data
	{
		public float AvgRating { get; set; }
		public int RatingsCount { get; set; }
	}

	public class RatingsResponse
	{
		/// <summary>
		/// Dictionary from RateableType name to list of ratings
		/// </summary>
		public Dictionary<string, List<Rating>> Ratings { get; set; }
	}

	public class Rating
	{
		[JsonConstructor]
		public Rating(string tid, int rating, RatingMeta meta)
		{
			RateableId = tid;
			Value = rating;
			// A Rating built with this constructor always has Meta set. The two-argument
			// constructor leaves Meta null.
			Meta = meta ?? new RatingMeta();
		}

		public Rating(string tid, int rating)
		{
			RateableId = tid;
			Value = rating;
		}

		public Rating() : this(null, 0, null)
		{
		}

		public string RateableId { get; set; }

		public int Value { get; set; }

		public RatingMeta Meta { get; set; }
	}
}
