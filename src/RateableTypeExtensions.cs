/*
 * Converts between rateable objects, the RateableType enum and the API strings that name each
 * type. GetRateableType and GetApiIdentifier classify an object, ToApiString and ToRateableType
 * turn a type into its string and back, and IsSingleRating and IsDailyLesson test one type.
 */
using System;

/// <summary>
/// Extension methods for mapping rating-related operations to types.
/// </summary>
public static class RateableTypeExtensions
{
    /// <summary>
    /// ToApiString and ToRateableType both read these constants, so changing one changes the string
    /// in both directions.
    /// </summary>
    const string SongApiString = "song",
                  MissionApiString = "mission",
                  TaskApiString = "task",
                  DailyLessonApiString = "daily_lesson";


    public static RateableType GetRateableType(this IRateable rateable)
    {
        // A song's data (the song with its score) rates the song.
        if (rateable is SongData)
        {
            return RateableType.Song;
        }
        // The last handler accepts any IRateable and throws ArgumentException naming the object.
        return TypeHelpers.Match(rateable,
                                 (Song song) => RateableType.Song,
                                 (Mission mission) => RateableType.Mission,
                                 (Task task) => RateableType.Task,
                                 (DailyLessonBlueprint lesson) => RateableType.DailyLesson,
                                 (IRateable other) =>
                                 {
                                     throw new ArgumentException(string.Format("No rateable type is defined for '{0}'", other));
                                 });
    }

    public static string GetApiIdentifier(this IRateable rateable)
    {
        // A song is found either directly or through its SongData wrapper; any other rateable
        // leaves song null.
        Song song = rateable is SongData ? ((SongData) rateable).Song : rateable as Song;
        // Songs get "song" or "song_syllabus" by their syllabus flag; other rateables use their
        // type's API string, so a Mission gives "mission".
        return song != null ? SongApiString +
                                  (song.IsFromSyllabus ? "_syllabus" : string.Empty) :
                   rateable.GetRateableType().ToApiString();
    }

    /// <summary>
    /// The daily lesson has no id: it has one rating for the player, not one per item.
    /// </summary>
    public static bool IsSingleRating(this RateableType type)
    {
        return type == RateableType.DailyLesson;
    }

    public static string ToApiString(this RateableType type)
    {
        switch (type)
        {
            case RateableType.Song:
                return SongApiString;
            case RateableType.Task:
                return TaskApiString;
            case RateableType.Mission:
                return MissionApiString;
            case RateableType.DailyLesson:
                return DailyLessonApiString;
            default:
                // Enum values with no string here, such as any values added to RateableType later,
                // throw instead of returning a default.
                throw new ArgumentException(string.Format("There is no API string defined for rateable type '{0}'", type));
        }
    }

    public static RateableType ToRateableType(this string apiString)
    {
        // A null or unknown string falls to the default case and throws, so "mission" maps to
        // Mission but "Mission" throws.
        switch (apiString)
        {
            case SongApiString:
                return RateableType.Song;
            case MissionApiString:
                return RateableType.Mission;
            case TaskApiString:
                return RateableType.Task;
            case DailyLessonApiString:
                return RateableType.DailyLesson;
            default:
                throw new ArgumentException(string.Format("No rateable type is defined for API string '{0}'", apiString));
        }
    }

    public static bool IsDailyLesson(this RateableType type)
    {
        return type == RateableType.DailyLesson;
    }
}
