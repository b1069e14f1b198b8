/*
 * Sends analytics events for three rating actions, clicked, cancelled and submitted, and picks
 * event names and payloads by the kind of rateable item through Match. Clicked and cancelled
 * handle songs, missions and tasks, while submitted also handles daily lessons. A kind with no
 * handler goes to a method that only writes a debug log naming its rateable type. On click, songs
 * and tasks each send two events: one with long descriptive keys, and one with short snake_case
 * keys and an average rounded to one decimal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class RatingAnalytics
{
	public static void SendClicked(IRateable rateable, string source)
	{
		rateable.Match(delegate(Song song)
		{
			// This event sends the song's average unrounded; the next event rounds it.
			Analytics.TrackEvent("Rating Clicked", new Dictionary<string, object>
			{
				{
					"Rating Accessed",
					source
				},
				{
					"Rating Song ID",
					song.SongId
				},
				{
					"Rating Song Title",
					song.Title
				},
				{
					"Rating Song Type",
					(int)song.Type
				},
				{
					"Rating Song Average",
					song.SongMeta.AverageRating.Value
				}
			}, false, true);
			// Rounds to one decimal by scaling: 3.46 becomes 34.6, rounds to 35, then divides back
			// to 3.5.
			Analytics.TrackEvent("Rating", new Dictionary<string, object>
			{
				{
					"source",
					source
				},
				{
					"song_id",
					song.SongId
				},
				{
					"rating_average",
					Mathf.Round(song.SongMeta.AverageRating.Value * 10f) / 10f
				}
			}, true, false);
		}, delegate(DBWBAAA mission)
		{
			// Missions send only this one short-keyed event on click, unlike songs and tasks.
			Analytics.TrackEvent("Mission Rating", new Dictionary<string, object>
			{
				{
					"source",
					source
				},
				{
					"mission_id",
					mission.Id
				},
				{
					"rating_average",
					Mathf.Round(mission.MetaData.AverageRating.Value * 10f) / 10f
				}
			}, true, false);
		}, delegate(EGKTaBB task)
		{
			// Task Type is added without the int cast used for the song type.
			Analytics.TrackEvent("Task Rating Clicked", new Dictionary<string, object>
			{
				{
					"Task Rating Source",
					source
				},
				{
					"Task Rating Task Title",
					task.Title
				},
				{
					"Task Rating Task Type",
					task.Type
				},
				{
					"Task Rating Average",
					task.MetaData.AverageRating
				}
			}, false, true);
			Analytics.TrackEvent("Task Rating", new Dictionary<string, object>
			{
				{
					"source",
					source
				},
				{
					"task_id",
					task.Id
				},
				{
					"rating_average",
					Mathf.Round(task.MetaData.AverageRating.Value * 10f) / 10f
				}
			}, true, false);
		}, new Action<IRateable>(RatingAnalytics.LogClickedUnsupported));
	}

	/// <summary>
	/// Only songs, missions and tasks have a cancelled handler; a daily lesson, like any other
	/// kind, goes to LogCancelledUnsupported.
	/// </summary>
	public static void SendCancelled(IRateable rateable)
	{
		rateable.Match(new Action<Song>(RatingAnalytics.SendSongCancelled), new Action<DBWBAAA>(RatingAnalytics.SendMissionCancelled), new Action<EGKTaBB>(RatingAnalytics.SendTaskCancelled), new Action<IRateable>(RatingAnalytics.LogCancelledUnsupported));
	}

	public static void SendSubmitted(IRateable rateable, int stars, string comments)
	{
		rateable.Match(delegate(Song song)
		{
			Analytics.TrackEvent("Rating Submitted", new Dictionary<string, object>
			{
				{
					"Rating Submitted Stars",
					stars
				},
				{
					"Rating Submitted Comments",
					comments
				},
				{
					"Rating Submitted Song Title",
					song.Title
				},
				{
					"Rating Submitted Song Type",
					(int)song.Type
				}
			}, true, true);
		}, delegate(DBWBAAA mission)
		{
			Analytics.TrackEvent("Mission Rating Submitted", new Dictionary<string, object>
			{
				{
					"Mission Rating Submitted Stars",
					stars
				},
				{
					"Mission Rating Submitted Comments",
					comments
				},
				{
					"Mission Rating Submitted Mission Title",
					mission.Title
				}
			}, true, true);
		}, delegate(EGKTaBB task)
		{
			Analytics.TrackEvent("Task Rating Submitted", new Dictionary<string, object>
			{
				{
					"Task Rating Submitted Stars",
					stars
				},
				{
					"Task Rating Submitted Comments",
					comments
				},
				{
					"Task Rating Submitted Task Title",
					task.Title
				},
				{
					"Task Rating Submitted Task Type",
					task.Type
				}
			}, true, true);
		}, delegate(DailyLessonBlueprint lesson)
		{
			// Expected length is sent as whole minutes; the int cast truncates, so 12.9 minutes is
			// reported as 12.
			Analytics.TrackEvent("Daily Lesson Rating Submitted", new Dictionary<string, object>
			{
				{
					"Daily Lesson Rating Submitted Stars",
					stars
				},
				{
					"Daily Lesson Rating Submitted Comments",
					comments
				},
				{
					"Daily Lesson Rating Submitted Expected Duration",
					(int)lesson.ExpectedLength.Value.TotalMinutes
				}
			}, true, true);
		}, new Action<IRateable>(RatingAnalytics.LogSubmittedUnsupported));
	}

	private static void LogClickedUnsupported(IRateable rateable)
	{
		// Daily lessons are the one known kind without a click handler and are logged here by
		// name; for kinds it does not know, GetRateableType throws instead.
		Debug.LogFormat("[RatingAnalytics] Unable to send 'clicked' event for rateable type '{0}'", new object[]
		{
			rateable.GetRateableType()
		});
	}

	/// <summary>
	/// The song parameter is unused, and the event carries no properties.
	/// </summary>
	private static void SendSongCancelled(Song song)
	{
		Analytics.TrackEvent("Rating Cancelled", null, true, true);
	}

	private static void SendMissionCancelled(DBWBAAA mission)
	{
		Analytics.TrackEvent("Mission Rating Cancelled", null, true, false);
	}

	private static void SendTaskCancelled(EGKTaBB task)
	{
		Analytics.TrackEvent("Task Rating Cancelled", null, true, false);
	}

	private static void LogCancelledUnsupported(IRateable rateable)
	{
		Debug.LogFormat("[RatingAnalytics] Unable to send 'cancelled' event for rateable type '{0}'", new object[]
		{
			rateable.GetRateableType()
		});
	}

	private static void LogSubmittedUnsupported(IRateable rateable)
	{
		Debug.LogFormat("[RatingAnalytics] Unable to send 'submitted' event for rateable type '{0}'", new object[]
		{
			rateable.GetRateableType()
		});
	}
}
