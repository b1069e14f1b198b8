/*
 * Maps rateable items to RateableType values, and converts those types to and from the strings
 * used for the API. GetRateableType picks the type by the item's concrete class through Match,
 * with one private handler per kind. GetRatingKey and ToApiString turn that type into a string,
 * and ToRateableType parses the string back. Unknown kinds or strings raise exceptions rather than
 * falling back to a default.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class RateableTypeConverter
{
	private const string SongKey = "song";

	private const string MissionKey = "mission";

	private const string TaskKey = "task";

	private const string DailyLessonKey = "daily_lesson";

	public static RateableType GetRateableType(this IRateable rateable)
	{
		// Handlers follow the order of the generic type arguments; the last, UnknownType, is the
		// fallback and throws NotSupportedException.
		return rateable.Match<RateableType, IRateable, Song, DBWBAAA, EGKTaBB, DailyLessonBlueprint>(new Func<Song, RateableType>(RateableTypeConverter.SongType), new Func<DBWBAAA, RateableType>(RateableTypeConverter.MissionType), new Func<EGKTaBB, RateableType>(RateableTypeConverter.TaskType), new Func<DailyLessonBlueprint, RateableType>(RateableTypeConverter.DailyLessonType), new Func<IRateable, RateableType>(RateableTypeConverter.UnknownType));
	}

	public static string GetRatingKey(this IRateable rateable)
	{
		if (rateable is Song)
		{
			// Song keys depend on the syllabus flag: a syllabus song yields "song_syllabus", any
			// other song "song". Other kinds use their API string.
			return "song" + ((!((Song)rateable).IsFromSyllabus) ? string.Empty : "_syllabus");
		}
		return rateable.GetRateableType().ToApiString();
	}

	public static string ToApiString(this RateableType type)
	{
		switch (type)
		{
		case RateableType.Song:
			return "song";
		case RateableType.Task:
			return "task";
		case RateableType.Mission:
			return "mission";
		case RateableType.DailyLesson:
			return "daily_lesson";
		default:
			// Any value other than the four mapped types throws.
			throw new ArgumentException(string.Format("There is no API string defined for rateable type '{0}'", type));
		}
	}

	public static RateableType ToRateableType(this string apiString)
	{
		if (apiString == "song")
		{
			return RateableType.Song;
		}
		if (apiString == "mission")
		{
			return RateableType.Mission;
		}
		if (apiString == "task")
		{
			return RateableType.Task;
		}
		if (apiString == "daily_lesson")
		{
			return RateableType.DailyLesson;
		}
		// Matching is exact and case-sensitive, so "Song" or " song" throws.
		throw new ArgumentException(string.Format("No rateable type is defined for API string '{0}'", apiString));
	}

	public static bool IsDailyLesson(this RateableType type)
	{
		return type == RateableType.DailyLesson;
	}

	private static RateableType SongType(Song song)
	{
		return RateableType.Song;
	}

	private static RateableType MissionType(DBWBAAA mission)
	{
		return RateableType.Mission;
	}

	private static RateableType TaskType(EGKTaBB task)
	{
		return RateableType.Task;
	}

	private static RateableType DailyLessonType(DailyLessonBlueprint lesson)
	{
		return RateableType.DailyLesson;
	}

	private static RateableType UnknownType(IRateable rateable)
	{
		throw new NotSupportedException();
	}
}
