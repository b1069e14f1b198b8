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

	public static UfNfEVA GetRateableType(this IRateable rateable)
	{
		// A rateable that is none of the four known kinds throws NotSupportedException through
		// UnknownType.
		return rateable.Match<UfNfEVA, IRateable, Song, DBWBAAA, EGKTaBB, ETcBXEe>(new Func<Song, UfNfEVA>(RateableTypeConverter.SongType), new Func<DBWBAAA, UfNfEVA>(RateableTypeConverter.MissionType), new Func<EGKTaBB, UfNfEVA>(RateableTypeConverter.TaskType), new Func<ETcBXEe, UfNfEVA>(RateableTypeConverter.DailyLessonType), new Func<IRateable, UfNfEVA>(RateableTypeConverter.UnknownType));
	}

	public static string GetRatingKey(this IRateable rateable)
	{
		// Only songs get a key that separates syllabus songs ("song_syllabus" versus "song"). The
		// popup stores its daily stamp per key, so the two are tracked apart.
		if (rateable is Song)
		{
			return "song" + ((!((Song)rateable).IsFromSyllabus) ? string.Empty : "_syllabus");
		}
		return rateable.GetRateableType().ToApiString();
	}

	/// <summary>
	/// ToRateableType reverses this mapping, so change both together.
	/// </summary>
	public static string ToApiString(this UfNfEVA type)
	{
		switch (type)
		{
		case UfNfEVA.Song:
			return "song";
		case UfNfEVA.Task:
			return "task";
		case UfNfEVA.Mission:
			return "mission";
		case UfNfEVA.DailyLesson:
			return "daily_lesson";
		default:
			throw new ArgumentException(string.Format("There is no API string defined for rateable type '{0}'", type));
		}
	}

	/// <summary>
	/// The comparison is exact and case-sensitive. Null or any other string throws
	/// ArgumentException.
	/// </summary>
	public static UfNfEVA ToRateableType(this string apiString)
	{
		if (apiString == "song")
		{
			return UfNfEVA.Song;
		}
		if (apiString == "mission")
		{
			return UfNfEVA.Mission;
		}
		if (apiString == "task")
		{
			return UfNfEVA.Task;
		}
		if (apiString == "daily_lesson")
		{
			return UfNfEVA.DailyLesson;
		}
		throw new ArgumentException(string.Format("No rateable type is defined for API string '{0}'", apiString));
	}

	public static bool IsDailyLesson(this UfNfEVA type)
	{
		return type == UfNfEVA.DailyLesson;
	}

	private static UfNfEVA SongType(Song song)
	{
		return UfNfEVA.Song;
	}

	private static UfNfEVA MissionType(DBWBAAA mission)
	{
		return UfNfEVA.Mission;
	}

	private static UfNfEVA TaskType(EGKTaBB task)
	{
		return UfNfEVA.Task;
	}

	private static UfNfEVA DailyLessonType(ETcBXEe lesson)
	{
		return UfNfEVA.DailyLesson;
	}

	private static UfNfEVA UnknownType(IRateable rateable)
	{
		throw new NotSupportedException();
	}
}
